/*
 * Editor-created asset holding two independent lookup lists: a hook position and camera rotation
 * for each portrait type, and a position offset for each character type.
 */
using System.Collections.Generic;
using ProjectX.Characters;
using UnityEngine;

[CreateAssetMenu(fileName = "CharacterPortraitPosition", menuName = "ProjectX/CharacterPortraitManager/CharacterPortraitPosition", order = 1)]
public class CharacterPortraitPositionData : ScriptableObject
{
	public List<PortraitTypePositionData> portraitPositions;
	public List<CharacterTypeOffsetData> characterOffsets;

	[System.Serializable]
	public struct PortraitTypePositionData
	{
		public CharacterPortraitManager.PortraitType portraitType;
		public Vector3 hookPosition;
		public Vector3 cameraRotation;
	}

	[System.Serializable]
	public struct CharacterTypeOffsetData
	{
		public CharacterType characterType;
		public Vector3 offsetPosition;
	}
}
