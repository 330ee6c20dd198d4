/*
 * Turns on one prefab in each variance entry that matches the chosen difficulty and turns off
 * every other prefab listed. Difficulty and seed are static; the two setters assign them before
 * Start reads them. The seed drives the pick, so a given seed repeats the same layout. A debug
 * index can force the pick, and a debug flag skips the whole process.
 */
using UnityEngine;

public class LevelScenarioVariance : MonoBehaviour 
{
	[System.Serializable]
	public class LevelScenarioVarianceData
	{
		public Level.eDifficulty Difficulty;
		public GameObject[] Prefabs;
	}
	public LevelScenarioVarianceData[] Variances;

	/// <summary>
	/// Defaults when the setters are never called: seed 0 and normal difficulty.
	/// </summary>
	static int				sRandomSeed				= 0;
	static Level.eDifficulty sDifficulty				= Level.eDifficulty.kNormal;

	public static void SetVarianceInputDifficulty(Level.eDifficulty difficulty)
	{
		sDifficulty = difficulty;
	}
	
	public static void SetVarianceInputRandomSeed(int randSeed)
	{
		sRandomSeed = randSeed;
	}

	void Start () 
	{
		// Seeds Unity's shared generator, so later Random calls anywhere in the scene also follow
		// from this seed.
		UnityEngine.Random.seed = sRandomSeed;

		if (!DebugCheats.disableLevelScenarioVariance)
		{
			// Only logs; every entry is still processed.
			if (Variances.Length > 3)
			{
				Debug.LogError("Can't have more than 3 level scenario variance. Please fix: " + name + "\n", this);
			}

			if (DebugCheats.levelScenarioVarianceTestIndex > 0)
			{
				Debug.Log("Level Scenario Variance: "
				          + "Not random."
				          + "  Using test index: " + DebugCheats.levelScenarioVarianceTestIndex
				       	  + " Difficulty: " + sDifficulty
				       	  + "\n");

				for (int iVariance = 0; iVariance < Variances.Length; iVariance ++)
				{
					LevelScenarioVarianceData varianceData = Variances[iVariance];
					if (varianceData.Difficulty == sDifficulty)
					{
						// The test index counts from 1; e.g. index 2 enables Prefabs[1], and an
						// index past the array, such as 5 with 3 prefabs, falls back to
						// Prefabs[0].
						int randIndex = DebugCheats.levelScenarioVarianceTestIndex - 1;

						if (randIndex >= varianceData.Prefabs.Length)
						{
							randIndex = 0;
						}

						for (int iPrefab = 0; iPrefab < varianceData.Prefabs.Length; iPrefab++)
						{
							if (iPrefab == randIndex)
							{
								varianceData.Prefabs[iPrefab].SetActive(true);
								Debug.Log(name + " turn on: " + varianceData.Prefabs[iPrefab].name + "\n",
								          varianceData.Prefabs[iPrefab]);
							}
							else
							{
								varianceData.Prefabs[iPrefab].SetActive(false);
							}
						}
					}
					else
					{
						for (int iPrefab = 0; iPrefab < varianceData.Prefabs.Length; iPrefab++)
						{
							varianceData.Prefabs[iPrefab].SetActive(false);
						}
					}
				}
			}
			else
			{
				Debug.Log("Level Scenario Variance: "
				          + "Rand: " + sRandomSeed
				          + " Difficulty: " + sDifficulty
				          + "\n");

				for (int iVariance = 0; iVariance < Variances.Length; iVariance ++)
				{
					LevelScenarioVarianceData varianceData = Variances[iVariance];
					if (varianceData.Difficulty == sDifficulty)
					{
						// Just keep the old code to not effect other logics
						UnityEngine.Random.Range(0, varianceData.Prefabs.Length);
						UnityEngine.Random.Range(0, varianceData.Prefabs.Length);
						
						// The upper bound is exclusive, so the index runs from 0 to Length - 1;
						// several entries with the same difficulty each get their own pick.
						int randomIndex = UnityEngine.Random.Range(0, varianceData.Prefabs.Length);

						for (int iPrefab = 0; iPrefab < varianceData.Prefabs.Length; iPrefab++)
						{
							if (iPrefab == randomIndex)
							{
								varianceData.Prefabs[iPrefab].SetActive(true);
								Debug.Log(name + " turn on: " + varianceData.Prefabs[iPrefab].name + "\n",
								          varianceData.Prefabs[iPrefab]);
							}
							else
							{
								varianceData.Prefabs[iPrefab].SetActive(false);
							}
						}
					}
					else
					{
						for (int iPrefab = 0; iPrefab < varianceData.Prefabs.Length; iPrefab++)
						{
							varianceData.Prefabs[iPrefab].SetActive(false);
						}
					}
				}
			}
		}
		else
		{
			Debug.Log("Level Scenario Variance: Off\n");
		}
	}
}
