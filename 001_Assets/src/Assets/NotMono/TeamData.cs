using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using JsonFx.Json;
using UnityEngine;

// The player's teams. TeamUnit holds each team's unit ids (slot 0 the Doctor, then the companions; 0 is an empty
// slot) and Index the team in use. The save holds it; PlayerPrefs keep a copy of the last edit (SaveToPrefs),
// which UserData merges in by LastModifiedTime when it loads or merges a save.
public class TeamData
{
	public enum TeamType
	{
		NormalTeam,
		SpecialTeam,
		RestraintTeam,
	}

	const string PrefsKey = "DWTEAMDATA";

	// A new array each time: teams are edited in place through UserData's teamUnitIds.
	public static uint[] default_team
	{
		get { return new uint[] { BagData.DefaultDoctorID, BagData.DefaultCompanionID, 0, 0, 0, 0 }; }
	}

	public List<uint[]> TeamUnit;
	public int Index;
	public TeamType UseWhichTeam;
	public uint[] SpecialTeam;
	public byte SpecialUnitNum;
	public uint[] RestraintTeam;
	public DateTime LastModifiedTime;

	public TeamData()
	{
		TeamUnit = new List<uint[]>() { default_team };
		SpecialTeam = new uint[default_team.Length];
		RestraintTeam = new uint[default_team.Length];
	}

	// A saved list of teams replaces the default team rather than adding to it.
	[OnDeserializing]
	void OnDeserializing(StreamingContext context)
	{
		TeamUnit = new List<uint[]>();
	}

	public uint[] GetSelectTeam()
	{
		return TeamUnit[Index];
	}

	public void ReplaceUnitID(uint oldID, uint newID)
	{
		foreach (uint[] team in TeamUnit)
		{
			ReplaceUnitID(team, oldID, newID);
		}
		ReplaceUnitID(SpecialTeam, oldID, newID);
		LastModifiedTime = DateTime.UtcNow;
	}

	static void ReplaceUnitID(uint[] team, uint oldID, uint newID)
	{
		for (int i = 0; i < team.Length; ++i)
		{
			if (team[i] == oldID)
			{
				team[i] = newID;
			}
		}
	}

	// New teams start with the Doctor of the team in use.
	public void ExpandSlots(int count, bool save)
	{
		uint doctor = TeamUnit.Count > 0 ? GetSelectTeam()[0] : BagData.DefaultDoctorID;
		for (int i = 0; i < count; ++i)
		{
			uint[] team = new uint[default_team.Length];
			team[0] = doctor;
			TeamUnit.Add(team);
		}

		if (save)
		{
			LastModifiedTime = DateTime.UtcNow;
			SaveToPrefs(this);
		}
	}

	// Takes the other copy's teams when they were edited later.
	public void Merge(TeamData other)
	{
		if (other == null || other.LastModifiedTime <= LastModifiedTime)
		{
			return;
		}

		TeamUnit = new List<uint[]>();
		foreach (uint[] team in other.TeamUnit)
		{
			TeamUnit.Add((uint[])team.Clone());
		}
		Index = other.Index;
		LastModifiedTime = other.LastModifiedTime;
	}

	public static TeamData LoadFromPrefs()
	{
		if (!PlayerPrefs.HasKey(PrefsKey))
		{
			return null;
		}
		return JsonReader.Deserialize<TeamData>(PlayerPrefs.GetString(PrefsKey));
	}

	public static void SaveToPrefs(TeamData data)
	{
		PlayerPrefs.SetString(PrefsKey, JsonWriter.Serialize(data));
	}
}
