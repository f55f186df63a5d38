/*
 * Loads stage settings from the StagesSettings JSON resource once, when the single instance is
 * first requested, and answers which tempo, fall value and music-sync mode apply. Every query
 * indexes the settings list by the integer value of dynamicStage, so the list order must follow
 * StageId. InitStage must run before those queries: the help and hinder stages borrow another
 * stage's settings, and DynamicStageChange switches them to a second one. GetNextBpm and
 * GetNextFpf also report each changed value to LogControler.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using static Data;

[System.Serializable]
class Stages
{
	/// <summary>
	/// JsonUtility reads only a top-level object, so the list is wrapped in this class.
	/// </summary>
	public List<Stage> settings;
}

[System.Serializable]
class Stage
{
	public enum MusicSync { NEVER, EVER, ATLEVEL };

	public uint ID;

	public bool mute;
	public MusicSync syncStatus;

	public uint linesPerLevel;
	public bool bpmChangeEachLine;

	/// <summary>
	/// Per-level fall values and tempos; a lookup past the end reuses the last element.
	/// </summary>
	public uint[] fpf;
	public float[] bpm;

}

public class StageSettingsControler
{
	private TextAsset stageSettingFile;

	private Stages stages;

	/// <summary>
	/// Last reported values, starting at 0, so the first nonzero value is always logged and an
	/// unchanged value is not logged again.
	/// </summary>
	private uint lastFpf;
	private float lastBpm;

	private StageId dynamicStage;

	private static StageSettingsControler instance = null;

	//Private constructor
	private StageSettingsControler()
	{
		Awake();
	}

	//runs after the constructor, used to return the instance of StageSettingsControler.
	public static StageSettingsControler GetInstance()
	{
		if (instance == null)
		{
			instance = new StageSettingsControler();
		}
		return instance;
	}

	private void Awake()
	{
		stageSettingFile = Resources.Load<TextAsset>("StagesSettings");
		stages = JsonUtility.FromJson<Stages>(stageSettingFile.text);

		Application.targetFrameRate = 60;
	}

	public void InitStage()
	{
		StageId stage = ApplicationControler.GetInstance().currentStage;

		switch (stage)
		{
			case StageId.TETRIS_HINDER:
				dynamicStage = StageId.TETRIS_APPLE;
				break;
			case StageId.TETRIS_HELP:
				dynamicStage = StageId.TETRIS_PEAR;
				break;
			default:
				dynamicStage = stage;
				break;
		}
	}

	public int GetCurrentStage()
	{
		return (int)ApplicationControler.GetInstance().currentStage;
	}

	public int GetDynamicStage()
	{
		return (int)dynamicStage;
	}

	public uint GetLinesPerLevel()
	{
		return stages.settings[GetDynamicStage()].linesPerLevel;
	}

	public float GetNextBpm(uint line)
	{
		Debug.Log("in GetNextBpm stage : " + GetDynamicStage());
		float bpm;

		if (stages.settings[GetDynamicStage()].mute)
		{
			bpm = 0f;
		}
		else if (stages.settings[GetDynamicStage()].bpmChangeEachLine)
		{
			bpm = stages.settings[GetDynamicStage()].bpm[Math.Min(line, stages.settings[GetDynamicStage()].bpm.Length - 1)];
		}
		else
		{
			uint level = line / stages.settings[GetDynamicStage()].linesPerLevel;
			bpm = stages.settings[GetDynamicStage()].bpm[Math.Min(level, stages.settings[GetDynamicStage()].bpm.Length - 1)];
		}

		if (lastBpm != bpm)
		{
			lastBpm = bpm;
			LogControler.GetInstance().BpmChange(bpm);
		}

		Debug.Log("bpm=" + bpm);
		return bpm;
	}

	public uint GetNextFpf(uint line)
	{
		// Same level and clamping as GetNextBpm, with no mute or per-line case.
		uint level = line / stages.settings[GetDynamicStage()].linesPerLevel;
		uint fpf;
		fpf = stages.settings[GetDynamicStage()].fpf[Math.Min(level, stages.settings[GetDynamicStage()].fpf.Length - 1)];

		if (lastFpf != fpf)
		{
			lastFpf = fpf;
			LogControler.GetInstance().FpfChange(fpf);
		}

		return fpf;
	}

	public bool IsEverSync()
	{
		return stages.settings[GetDynamicStage()].syncStatus == Stage.MusicSync.EVER;
	}

	public bool IsAtLevelSync()
	{
		return stages.settings[GetDynamicStage()].syncStatus == Stage.MusicSync.ATLEVEL;
	}

	public bool IsMute()
	{
		return stages.settings[GetDynamicStage()].mute;
	}

	public bool IsStage(StageId stage)
	{
		//verify if it's the same value

		return stage == ApplicationControler.GetInstance().currentStage;
	}

	public void DynamicStageChange(bool second)
	{
		StageId stage = ApplicationControler.GetInstance().currentStage;

		switch (stage)
		{
			case StageId.TETRIS_HINDER:
				// second selects the other borrowed stage; stages other than hinder and help keep
				// their own settings.
				if (second)
				{
					dynamicStage = StageId.TETRIS_ORANGE;
				}
				else
				{
					dynamicStage = StageId.TETRIS_APPLE;
				}
				break;
			case StageId.TETRIS_HELP:
				if (second)
				{
					dynamicStage = StageId.TETRIS_BANANA;
				}
				else
				{
					dynamicStage = StageId.TETRIS_PEAR;
				}
				break;
			default:
				dynamicStage = stage;
				break;
		}
	}
}
