/*
 * Serializable avatar record with public id and URL fields, both empty strings when constructed
 * without arguments.
 */
using System;
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Battleship.Ranks;
using FENLEREN.Core;
using FENLEREN.Utils;
namespace Battleship.Data
{
	[Serializable]
	public class AvatarData	
	{
		public string Id;
		public string Url;

		public AvatarData(string id = "", string url = "")
		{
			Id = id;
			Url = url;
		}
	}
}
