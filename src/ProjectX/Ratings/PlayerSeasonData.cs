/*
 * Maps one DynamoDB item per player, keyed by PlayerID, with all of the player's seasons stored as
 * one string attribute through SeasonsConverter.
 */
using UnityEngine;
using Amazon.DynamoDBv2.DataModel;

namespace ProjectX.Ratings
{
	[DynamoDBTable("MP_PlayerRankings")]
	public class PlayerSeasonData 
	{
	    [DynamoDBHashKey]
	    public string PlayerID
	    {
	        get;
	        set;
	    }

	    [DynamoDBProperty(typeof(SeasonsConverter))]
	    public Seasons Seasons
	    {
	        get;
	        set;
	    }
	}
}
