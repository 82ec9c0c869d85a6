/*
 * A persistent singleton that picks the active instrument's curriculum, indexes its lesson units
 * by id, and launches the game scene for a unit. SetCurriculum must run before GetUnit or
 * IsUnitInCurriculum, because they read the static units dictionary that it rebuilds. Awake calls
 * it for the violin on the registered instance. The current curriculum and the index are static,
 * so every scene shares them. Each Run method starts a coroutine on the instance that waits for
 * MenuMaster to load a scene, waits one more frame, and then hands the unit or settings to that
 * scene's master class.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CurriculumControl : StaticBehaviour<CurriculumControl> {
	
	#region Structs
	[System.Serializable]
	public struct CurriculumInfo {
		public Instrument instrument;
		public Curriculum curriculum;

		public EndlessRhythmInfo endlessRhythmInfo;
		public EndlessPitchInfo endlessPitchInfo;
	}
	
	private struct CurriculumUnitInfo {
		public Unit unit;
		public int missionNum, unitNum;
	}
	#endregion

	#region Instance variables
	public string pitchScene;
	public string rhythmScene;
	public string recorderScene;
	
	public CurriculumInfo[] curriculums;
	#endregion
	
	#region Class variables
	/// <summary>
	/// Copy of the chosen entry from curriculums; every getter and run method reads from it.
	/// </summary>
	static CurriculumInfo curCurriculum;
	
	/// <summary>
	/// Maps a unit id to the unit, its lesson index and its position in that lesson; SetCurriculum
	/// rebuilds it from scratch on each call.
	/// </summary>
	static Dictionary<string, CurriculumUnitInfo> units;
	#endregion

	protected override void Awake() {
		base.Awake();

		// Only the object registered as the instance persists across scene loads and selects the
		// default curriculum.
		if( instance == this ) {
			DontDestroyOnLoad( gameObject );
			SetCurriculum( Instrument.Violin );
		}
	}
	
	public static void SetCurriculum( Instrument instrument ) {
		bool found = false;
		foreach( var info in instance.curriculums ) {
			if( info.instrument == instrument ) {
				curCurriculum = info;
				found = true;
				break;
			}
		}
		// With no matching instrument it falls back to the first configured entry, so curriculums
		// must not be empty.
		if( !found ) {
			DebugExtras.LogWarning( "No curriculum found for " + instrument );
			curCurriculum = instance.curriculums[0];
		}

		units = new Dictionary<string, CurriculumUnitInfo>();
		int missionNum = 0; int unitNum;
		foreach( var mission in curCurriculum.curriculum.missions ) {
			// unitNum counts only units actually added, so null slots and duplicates don't advance
			// it; e.g. units A, null, A, B give A position 0 and B position 1.
			unitNum = 0;
			foreach( var unit in mission.units ) {
				if( unit ) {
					CurriculumUnitInfo curUnit;
					curUnit.unit = unit;
					curUnit.missionNum = missionNum;
					curUnit.unitNum = unitNum;
					// The first occurrence of an id wins; a later duplicate is reported against
					// the first one's lesson:position and skipped.
					if( !units.TryAdd( unit.id, curUnit ) ) {
						DebugExtras.LogWarning( "Unit " + unit.name + " already in curriculum at " + units[unit.id].missionNum + ":" + units[unit.id].unitNum );
					} else {
						unitNum++;
					}
				}
			}
			
			missionNum++;
		}
	}

	public static Unit GetUnit( string unitID ) {
		CurriculumUnitInfo info;
		if( units.TryGetValue( unitID, out info ) ) {
			return info.unit;
		}

		// Unknown ids log a warning and return null, so callers must check the result.
		DebugExtras.LogWarning( "No unit found for instrument " + curCurriculum.instrument + " with ID " + unitID );
		return null;
	}

	public static bool IsUnitInCurriculum( string unitID ) {
		return units.ContainsKey( unitID );
	}

	public static EndlessPitchInfo GetEndlessPitchInfo() {
		return curCurriculum.endlessPitchInfo;
	}
	public static EndlessRhythmInfo GetEndlessRhythmInfo() {
		return curCurriculum.endlessRhythmInfo;
	}

	/// <summary>
	/// Collects units of type T in order: lesson units lesson by lesson, then extra units. Nulls
	/// and other types are skipped, and unlike the id index, duplicates are kept.
	/// </summary>
	public static IList<T> GetUnitsOfType<T>() where T : Unit {
		var typeList = new List<T>();

		foreach( var mission in curCurriculum.curriculum.missions ) {
			foreach( var unit in mission.units ) {
				T showUnit = unit as T;
				if( showUnit ) {
					typeList.Add( showUnit );
				}
			}
		}

		foreach( var unit in curCurriculum.curriculum.extraUnits ) {
			T showUnit = unit as T;
			if( showUnit ) {
				typeList.Add( showUnit );
			}
		}

		return typeList;
	}

	/// <summary>
	/// Counts the non-null units of exactly ofUnit's runtime type that come before it in the
	/// lessons; e.g. lessons [pitch P1, rhythm R1, pitch P2] give P2 the index 1. Extra units are
	/// not searched, and -1 means it was not found.
	/// </summary>
	public static int GetIndexOfUnitType( Unit ofUnit ) {
		int curIndex = 0;

		Type refType = ofUnit.GetType();
		foreach( var mission in curCurriculum.curriculum.missions ) {
			foreach( var unit in mission.units ) {
				if( unit == ofUnit ) {
					return curIndex;
				} else if( unit && unit.GetType() == refType ) {
					curIndex++;
				}
			}
		}

		DebugExtras.LogError( "Couldn't find " + ofUnit.name + " in this curriculum " + curCurriculum.instrument );
		return -1;
	}
	
	public static IEnumerable<Curriculum.Lesson> GetMissions() {
		foreach( var mission in curCurriculum.curriculum.missions ) {
			yield return mission;
		}
	}

	/// <summary>
	/// Reads the first entry matching the instrument without changing the current curriculum; it
	/// yields nothing if no entry matches.
	/// </summary>
	public static IEnumerable<Curriculum.Lesson> GetMissions( Instrument forInstrument ) {
		foreach( var curriculum in instance.curriculums ) {
			if( curriculum.instrument == forInstrument ) {
				foreach( var mission in curriculum.curriculum.missions ) {
					yield return mission;
				}
				yield break;
			}
		}
	}

	/// <summary>
	/// Dispatches by runtime type; a tune unit loads the recorder scene and then passes the unit to
	/// the RecordingScreen found there.
	/// </summary>
	public static void RunCurriculumUnit( Unit unit ) {
		if( unit is PitchUnit ) {
			instance.StartCoroutine( instance.LoadPitch( (PitchUnit)unit ) );
		} else if( unit is RhythmUnit ) {
			instance.StartCoroutine( instance.LoadRhythm( (RhythmUnit)unit ) );
		} else if( unit is TuneUnit ) {
			LoadUnitScene( instance.recorderScene, () => {
				var screen = FindObjectOfType<RecordingScreen>();
				screen.RecordTune( (TuneUnit)unit );
			} );
		} else {
			DebugExtras.LogError( "Unsupported unit type " + unit.GetType() );
		}
	}

	/// <summary>
	/// Other game types are ignored, and difficulty is used only for rhythm.
	/// </summary>
	public static void RunEndlessGame( GameType game, int difficulty = 0 ) {
		if( game == GameType.Pitch ) {
			instance.StartCoroutine( instance.LoadEndlessPitch( curCurriculum.endlessPitchInfo ) );
		} else if( game == GameType.Rhythm ) {
			instance.StartCoroutine( instance.LoadEndlessRhythm( curCurriculum.endlessRhythmInfo, difficulty ) );
		}
	}
	
	public static void RunPracticeGame( Unit unit, int difficulty ) {

		if( unit is RhythmUnit ) {
			instance.StartCoroutine( instance.LoadPracticeRhythm( (RhythmUnit)unit, difficulty ) );
		} else if( unit is PitchUnit ) {
			instance.StartCoroutine( instance.LoadPracticePitch( (PitchUnit)unit, difficulty ) );
		}
	}

	IEnumerator LoadPitch( PitchUnit pitchUnit ) {
		yield return MenuMaster.LoadScene( pitchScene );
		// One extra frame passes after the scene load finishes before the unit is handed over;
		// every loader below uses the same two-step wait.
		yield return null;
		BobbleMaster.LoadUnit( pitchUnit );
	}

	IEnumerator LoadEndlessPitch( EndlessPitchInfo endlessInfo ) {
		yield return MenuMaster.LoadScene( pitchScene );
		yield return null;
		BobbleMaster.LoadEndless( endlessInfo );
	}

	IEnumerator LoadPracticePitch( PitchUnit pitchUnit, int difficulty ) {
		yield return MenuMaster.LoadScene( pitchScene );
		yield return null;
		BobbleMaster.LoadPractice( pitchUnit, difficulty );
	}

	IEnumerator LoadRhythm( RhythmUnit rhythmUnit ) {
		yield return MenuMaster.LoadScene( rhythmScene );
		yield return null;
		RhythmMaster.LoadUnit( rhythmUnit );
	}
	
	IEnumerator LoadEndlessRhythm( EndlessRhythmInfo endlessInfo, int difficulty ) {
		yield return MenuMaster.LoadScene( rhythmScene );
		yield return null;
		RhythmMaster.LoadEndless( endlessInfo, difficulty );
	}

	IEnumerator LoadPracticeRhythm( RhythmUnit rhythmUnit, int difficulty ) {
		yield return MenuMaster.LoadScene( rhythmScene );
		yield return null;
		RhythmMaster.LoadPractice( rhythmUnit, difficulty );
	}

	static void LoadUnitScene( string sceneName, Action onLoaded ) {
		instance.StartCoroutine( instance._LoadUnitScene( sceneName, onLoaded ) );
	}

	/// <summary>
	/// Shared loader for scenes without a dedicated coroutine; onLoaded may be null.
	/// </summary>
	IEnumerator _LoadUnitScene( string sceneName, Action onLoaded ) {
		yield return MenuMaster.LoadScene( sceneName );
		yield return null;
		DebugExtras.Log( "Scene loaded" );
		if( onLoaded != null ) {
			onLoaded();
		}
	}
}
