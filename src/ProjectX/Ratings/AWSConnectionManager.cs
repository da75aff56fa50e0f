using UnityEngine;
using Amazon.CognitoIdentity;
using Amazon.DynamoDBv2;
using Amazon;
using Amazon.Runtime;
using System.Collections.Generic;
using Amazon.DynamoDBv2.DataModel;
using SELDELOR.Utils;

namespace ProjectX.Ratings
{
	/// <summary>
	/// Singleton for generating clients to create and manage amazon resource instances
	/// (e.g. dynamodb, identity pool, etc). The available regions and their paired
	/// identity pool ids are set in the serialized availableRegions list.
	/// </summary>
	public class AWSConnectionManager : Singleton<AWSConnectionManager>
	{
		[System.Serializable]
		private class RegionAndIdentityPool
		{
			public string PoolRegion = string.Empty;
			public string IdentityPoolID = string.Empty;
		}
		[SerializeField]
		private List<RegionAndIdentityPool> availableRegions;
		/// <summary>
		/// Must also appear in availableRegions, or GetIdentityPoolID returns an empty pool id.
		/// </summary>
		private string DefaultRegion = RegionEndpoint.USEast1.SystemName;

		private string _chosenRegion = null;
		public string ChosenRegion
		{
			get
			{
				// Resolved once and cached; later changes to the override have no effect after
				// first access.
				if (_chosenRegion == null)
				{
					// Use game_config override, if game_config has an eligible override
					if (Singleton<GameConfig>.Instance != null && !string.IsNullOrEmpty(Singleton<GameConfig>.Instance.awsRegionOverride) &&
						IsValidRegionString(Singleton<GameConfig>.Instance.awsRegionOverride))
						_chosenRegion = Singleton<GameConfig>.Instance.awsRegionOverride;
					else
						// Default to default
						_chosenRegion = DefaultRegion;
				}
				return _chosenRegion;
			}
		}
		private RegionEndpoint ChosenRegionEndpoint { get { return RegionEndpoint.GetBySystemName(ChosenRegion); } }
		private AWSCredentials _credentials = null; 
		private AWSCredentials Credentials
		{
			get 
			{
				if (_credentials == null)
				{
					// Credentials and endpoint both follow ChosenRegion, so the identity pool
					// region matches the client region.
					_credentials = new CognitoAWSCredentials(GetIdentityPoolID(ChosenRegion), ChosenRegionEndpoint);
				}
				return _credentials;
				
			}
		}
		/// <summary>
		/// Static, so the client outlives this instance and keeps the region and credentials of its
		/// first creation.
		/// </summary>
		private static IAmazonDynamoDB _ddbClient = null;
		public IAmazonDynamoDB DynamoDBClient
		{
			get
			{
				if (_ddbClient == null)
				{
					_ddbClient = new AmazonDynamoDBClient(Credentials, ChosenRegionEndpoint);
				}
				return _ddbClient;
			}
		}
		private DynamoDBContext _context = null;
		public DynamoDBContext Context
		{
			get
			{
				if (_context == null)
				{
					// Sets up the DynamoDB context object
					_context = new DynamoDBContext(DynamoDBClient);
				}
				return _context;
			}
		}

		void Awake()
		{
			// Keeps the AWS initializer object alive across scene loads so cached clients keep
			// working.
			DontDestroyOnLoad(this);
			Amazon.UnityInitializer.AttachToGameObject(this.gameObject);
		}

		/// <summary>
		/// Returns if the value set for the region in game_config is in availableRegions, and
		/// logs if not
		/// </summary>
		/// <returns></returns>
		private bool IsValidRegionString(string regionStr)
		{
			// Exact, case-sensitive comparison; "US-EAST-1" does not match "us-east-1".
			for (int i = 0; i < availableRegions.Count; i++)
			{
				if (availableRegions[i].PoolRegion == regionStr)
					return true;
			}
			Debug.LogWarningFormat("Region set in game_config.txt ({0}) is not valid.", regionStr);
			return false;
		}
		/// <summary>
		/// Returns the identity pool id for given region if valid and there exists a paired
		/// identity pool id, otherwise returns default region's identity pool id
		/// </summary>
		/// <param name="region"></param>
		/// <returns></returns>
		private string GetIdentityPoolID(string region)
		{
			for (int i = 0; i < availableRegions.Count; i++)
			{
				if (availableRegions[i].PoolRegion == region)
					return availableRegions[i].IdentityPoolID;
			}
			// No match for the region, fall back to the default region
			if (region != DefaultRegion)
				return GetIdentityPoolID(DefaultRegion);
			return string.Empty;
		}
	}
}
