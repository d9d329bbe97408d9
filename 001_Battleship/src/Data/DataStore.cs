/*
 * Loads game descriptors: ship descriptors as plain JSON text from Resources, and fleet and arena
 * descriptors as encrypted byte assets fetched through ResourceManager. Encrypted assets share one
 * layout: a four-byte signature, four header bytes, a 16-byte AES IV, then ciphertext whose
 * plaintext is a 32-bit length followed by that many bytes of UTF-8 JSON. The AES key is the
 * SHA-256 hash of the asset's logical path plus ".json", so a different path yields a different
 * key. Classic-mode ids are built from a shared base descriptor and relabelled.
 */
using Battleship.Data.Descriptor;
using Battleship.UI;
using FENLEREN.Debugging;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
namespace Battleship.Data
{
	public class DataStore
	{
		public struct ArchiveEntry
		{
			public string path;
			public long start;
			public long length;
		}
		public static byte[] SIGNATURE = new byte[4] { 66, 83, 65, 82 };
		public static uint VERSION = 0u;
		private const string DATASTORE_OUTPUT_ARCHIVE = "DataStore.dat";
		public const int AES_IV_SIZE = 16;
		private const string SHIP_BASE_PATH = "Ships/";
		private const string FLEET_BASE_PATH = "Fleet/";
		private const string ARENA_BASE_PATH = "Arena/";
		/// <summary>
		/// Returns a new array on every call; its order fixes which commander each random index in
		/// LoadRandomFleetDesc maps to.
		/// </summary>
		public static string[] ListPossibleCommanders()
		{
			return new string[7]
			{
				"ENG",
				"IGN",
				"VIK",
				"NPL",
				"ITA",
				"RYN",
				"AAF"
			};
		}
		public static string[] ListPossibleArenas()
		{
			return new string[]
			{
				"Montevideo",
				"MaunsellForts",
				"BalticSea",
				"StraitofGibraltar",
				"FortStAngelo",
				"DoverCliffs",
				"ColossusBay"
			};
		}
		public static ShipDesc LoadShipDesc(string shipDescriptorId)
		{
			string path = SHIP_BASE_PATH + shipDescriptorId;
			TextAsset textAsset = Resources.Load<TextAsset>(path);
			if (textAsset == null)
			{
				// A missing or unparsable ship text logs an error and yields null instead of
				// throwing.
				M.LogErrorF("DataStore", "ShipDesc not found: {0}", new object[1] { path });
				return null;
			}
			try
			{
				ShipDesc shipDesc = JsonUtility.FromJson<ShipDesc>(textAsset.text);
				shipDesc.Resolve();
				return shipDesc;
			}
			catch (Exception)
			{
				M.LogErrorF("DataStore", "Unable to parse ShipDesc: {0}", new object[1] { path });
				return null;
			}
		}
		public static ArenaDesc LoadArenaDesc(string arenaDescriptorId)
		{
			LoadArchive();
			// IndexOf > 0 matches ids containing "Classic" after their first character, so
			// "Classic" itself loads normally and the recursion stops; for example, "XClassic"
			// loads the Classic arena and renames it.
			if (arenaDescriptorId.IndexOf("Classic") > 0)
			{
				ArenaDesc arenaDesc = LoadArenaDesc("Classic");
				arenaDesc.id = arenaDescriptorId;
				arenaDesc.Resolve();
				return arenaDesc;
			}
			string path = ARENA_BASE_PATH + arenaDescriptorId;
			TextAsset textAsset = ResourceManager.LoadResource<TextAsset>(arenaDescriptorId + ".bytes", ARENA_BASE_PATH, "datastore", "");
			Stream stream = _DecryptionStream(new MemoryStream(textAsset.bytes), path + ".json");
			byte[] lengthBytes = new byte[4];
			// The first four plaintext bytes give the JSON byte length in machine byte order, and
			// BinaryReader then reads exactly that many bytes.
			stream.Read(lengthBytes, 0, lengthBytes.Length);
			int length = BitConverter.ToInt32(lengthBytes, 0);
			byte[] jsonBytes = new byte[length];
			jsonBytes = new BinaryReader(stream).ReadBytes(length);
			stream.Close();
			string json = Encoding.UTF8.GetString(jsonBytes);
			try
			{
				ArenaDesc loadedArenaDesc = JsonUtility.FromJson<ArenaDesc>(json);
				loadedArenaDesc.Resolve();
				return loadedArenaDesc;
			}
			catch (Exception)
			{
				M.LogErrorF("DataStore", "Unable to parse ArenaDesc: {0}", new object[1] { path });
				return null;
			}
		}
		public static void LoadArchive()
		{
		}
		public static FleetDesc LoadRandomFleetDesc(EGameMode gameMode)
		{
			// Picks a commander uniformly via the shared game random; Classic mode appends "_CLA"
			// so that LoadFleetDesc builds it from the shared CLA fleet.
			int index = GameController.s_Random.Next(ListPossibleCommanders().Length);
			string fleetId = ListPossibleCommanders()[index];
			if (gameMode == EGameMode.Classic)
			{
				fleetId += "_CLA";
			}
			return LoadFleetDesc(fleetId);
		}
		private static Stream _DecryptionStream(Stream file, string path)
		{
			byte[] iv = new byte[AES_IV_SIZE];
			byte[] signature = new byte[SIGNATURE.Length];
			file.Read(signature, 0, SIGNATURE.Length);
			for (int i = 0; i < SIGNATURE.Length; i++)
			{
				if (signature[i] != SIGNATURE[i])
				{
					file.Close();
					return null;
				}
			}
			byte[] pathBytes = Encoding.UTF8.GetBytes(path);
			// A 32-byte SHA-256 digest gives an AES-256 key that depends only on the path string,
			// so the same path always decrypts with the same key.
			byte[] key = new SHA256Managed().ComputeHash(pathBytes);
			byte[] header = new byte[4];
			// These four header bytes are read only to advance the stream and are not otherwise
			// used.
			file.Read(header, 0, header.Length);
			file.Read(iv, 0, AES_IV_SIZE);
			ICryptoTransform transform = new AesManaged().CreateDecryptor(key, iv);
			// Decryption happens lazily as the caller reads; AesManaged defaults to CBC mode with
			// PKCS7 padding.
			return new CryptoStream(file, transform, CryptoStreamMode.Read);
		}
		public static FleetDesc LoadFleetDesc(string fleetDescriptorId)
		{
			LoadArchive();
			// For an id such as "ENG_CLA", the shared CLA fleet is loaded, its commander is set to
			// "ENG", and each ship is renamed to the id plus slot + 1, so slot 0 becomes
			// "ENG_CLA1".
			int suffixIndex = fleetDescriptorId.IndexOf("_CLA");
			if (suffixIndex >= 0)
			{
				FleetDesc fleetDesc = LoadFleetDesc("CLA");
				if (fleetDesc == null)
				{
					return null;
				}
				string commanderId = fleetDescriptorId.Substring(0, suffixIndex);
				fleetDesc.id = fleetDescriptorId;
				fleetDesc.commanderId = commanderId;
				foreach (ShipDesc shipDesc in fleetDesc.allShips)
				{
					int slotNumber = shipDesc.slot + 1;
					shipDesc.id = fleetDescriptorId + slotNumber;
				}
				fleetDesc.Resolve();
				return fleetDesc;
			}
			string path = FLEET_BASE_PATH + fleetDescriptorId;
			TextAsset textAsset = ResourceManager.LoadResource<TextAsset>(fleetDescriptorId + ".bytes", FLEET_BASE_PATH, "datastore", "");
			Stream stream = _DecryptionStream(new MemoryStream(textAsset.bytes), path + ".json");
			byte[] lengthBytes = new byte[4];
			stream.Read(lengthBytes, 0, lengthBytes.Length);
			int length = BitConverter.ToInt32(lengthBytes, 0);
			byte[] jsonBytes = new byte[length];
			jsonBytes = new BinaryReader(stream).ReadBytes(length);
			stream.Close();
			string json = Encoding.UTF8.GetString(jsonBytes);
			try
			{
				FleetDesc loadedFleetDesc = JsonUtility.FromJson<FleetDesc>(json);
				loadedFleetDesc.Resolve();
				return loadedFleetDesc;
			}
			catch (Exception)
			{
				M.LogErrorF("DataStore", "Unable to parse FleetDesc: {0}", new object[1] { path });
				return null;
			}
		}
	}
}
