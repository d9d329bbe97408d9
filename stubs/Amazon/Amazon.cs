// Stands in for the AWS SDK for Unity (Amazon core): region endpoints, SDK settings and the Unity
// initializer. Nothing here talks to a network.
using System.Collections.Generic;
using UnityEngine;

namespace Amazon
{
	public class RegionEndpoint
	{
		static readonly Dictionary<string, RegionEndpoint> s_Regions = new Dictionary<string, RegionEndpoint>();

		RegionEndpoint(string systemName) { SystemName = systemName; }

		public string SystemName { get; }

		/// <summary>The endpoint for a region name such as "us-east-1"; the same object for the same name.</summary>
		public static RegionEndpoint GetBySystemName(string systemName)
		{
			RegionEndpoint region;
			if (!s_Regions.TryGetValue(systemName, out region))
				s_Regions[systemName] = region = new RegionEndpoint(systemName);
			return region;
		}

		public override string ToString() => SystemName;
	}

	public static class AWSConfigs
	{
		public enum HttpClientOption
		{
			UnityWebRequest,
		}

		public static HttpClientOption HttpClient { get; set; }
	}

	public static class UnityInitializer
	{
		/// <summary>The GameObject the SDK was attached to.</summary>
		public static GameObject GameObject { get; private set; }

		public static void AttachToGameObject(GameObject gameObject)
		{
			GameObject = gameObject;
		}
	}
}

namespace Amazon.Runtime
{
	/// <summary>Credentials the SDK's clients are made with.</summary>
	public abstract class AWSCredentials
	{
	}
}

namespace Amazon.CognitoIdentity
{
	/// <summary>Cognito identity-pool credentials: holds the pool and region; fetches nothing.</summary>
	public class CognitoAWSCredentials : Amazon.Runtime.AWSCredentials
	{
		public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
		{
			IdentityPoolId = identityPoolId;
			Region = region;
		}

		public string IdentityPoolId { get; }

		public RegionEndpoint Region { get; }
	}
}
