/*
 * Places bonus-level pickups and blocks along the track as the player moves forward in z. The
 * constructor turns each wave table into a DataWave, gives it an absolute z by adding its distance
 * to the previous wave's (the first to the player's start z), and registers the total number of
 * item pickups with Stats. Once StartWaves sets progress, Update spawns every wave whose z lies
 * within the visibility limit ahead of the player; after the last wave is spawned it waits until
 * the player reaches that wave's z, then calls OnWaveCompleted and stops. SetPaused and
 * CancelWaves only change the state Update checks.
 */
using System.Collections;
using System.Collections.Generic;

using Obnotia.Utils;

namespace Game {
	/**
	 * This data class stores the field information about how to create a bonus object
	 * */
	public class DataWaveField
	{
		public string strId;
		public float offsetX;
		public float offsetY;
		public int column;

		/// <summary>
		/// Reads the id, x offset and y offset from a parameter string; missing keys keep their
		/// defaults, float.Parse throws on a malformed number, and the column is set by DataWave.
		/// </summary>
		public DataWaveField(string data) {
			strId = "";
			offsetX = 0.0f;
			offsetY = 0.0f;
			column = 0;
			
			Dictionary<string, string> parameters = SCommon.GetParams(data);
			
			if (parameters.ContainsKey("id")) strId = parameters["id"];
			if (parameters.ContainsKey("ox")) offsetX = float.Parse(parameters["ox"]); 
			if (parameters.ContainsKey("oy")) offsetY = float.Parse(parameters["oy"]);
		}		
	}
	
	/**
	 * This data class stores the information about a single fixed wave.
	 * */
	public class DataWave
	{
		public const int TOTAL_COLUMNS = 3;
		
		public List<DataWaveField> dataFields;
		public float distance;
		public float pos_z;

		
		public DataWave(Hashtable table, float factorDistance = 1.0f) {
			string s;
			// The unbox cast needs the "d" entry to be stored as a float; the factor scales all
			// distances in the level.
			distance = (float)table["d"] * factorDistance;
			pos_z = distance;

			dataFields = new List<DataWaveField>();
			DataWaveField data;
			// Columns are read from keys c1 to c3 and kept 0-based; absent or empty columns add no
			// field.
			for(int i = 0; i < TOTAL_COLUMNS; i++) {
				string idColumn = "c" + (i+1);
				if(table.Contains(idColumn)) {
					s = table[idColumn].ToString();
					if(s.Length > 0) {
						data = new DataWaveField(s);
						data.column = i;
						dataFields.Add(data);
					}
				}
			}
		}
		
		public void Free() {
			for(int i = dataFields.Count-1; i >= 0; i--) {
				dataFields[i] = null;
			}
			dataFields = null;
		}
	}
	
	/**
	 * This class stores the information about a continguous block of fixed waves.
	 * */
	public class WaveManager 
	{
		const int ST_INDEF = 0;
		const int ST_INIT = 1;
		const int ST_PROGRESS = 2;
		const int ST_END = 3;
		const int ST_PAUSED = 4;

		private GameDemo m_gameRef;
		private LevelBonus m_levelRef;
		
		private int m_nextIndex;
		private DataWave[] m_dtWaves;
		private int m_state;
		private float m_zBase;
		private float m_zLimit;
		private bool m_isCreationCompleted;

		public WaveManager(GameDemo game, LevelBonus level, ArrayList dataWaves) {
			m_gameRef = game;
			m_levelRef = level;
			m_nextIndex = 0;
			m_zLimit = 0.0f;
			m_state = ST_INIT;
			m_zBase = m_levelRef.player.z;
			m_isCreationCompleted = false;
			
			int totalBonuses = 0;
			// Precalcular los objetos de recogida pendientes del nivel:
			m_dtWaves = new DataWave[dataWaves.Count];
			for(int i = 0; i < m_dtWaves.Length; i++) {
				m_dtWaves[i] = new DataWave(dataWaves[i] as Hashtable, GameDemo.settings.bonusFactorDistance);
				if(i == 0) {
					m_dtWaves[i].pos_z = m_zBase + m_dtWaves[i].distance;
				}
				else {
					m_dtWaves[i].pos_z = m_dtWaves[i - 1].pos_z + m_dtWaves[i].distance;
				}

				for(int j = m_dtWaves[i].dataFields.Count - 1; j >= 0; j--) {
					BonusObjectData bonusData = GameDemo.settings.GetBonusObjectData(m_dtWaves[i].dataFields[j].strId);
					// Only TYPE_ITEM fields count toward the collectible total; solid blocks are
					// left out.
					if(bonusData.strType == BonusObjectData.TYPE_ITEM) {
						totalBonuses++;
					}
				}
			}

			Stats.instance.RegisterCollectible("0", (GameDemo.indexLevel + 1), totalBonuses);
		}
		
		public void StartWaves(int index) {
			// An out-of-range index is ignored and the state does not change.
			if(index >= 0 && index < m_dtWaves.Length) {
				m_nextIndex = index;
				m_zLimit = 0.0f;
				m_state = ST_PROGRESS;
			}
		}
		
		public void CancelWaves() {
			m_state = ST_INDEF;
		}

		/// <summary>
		/// Pausing only affects a running manager, and resuming only a paused one, so init, end and
		/// cancelled states stay put.
		/// </summary>
		public void SetPaused(bool pause) {
			if(pause) {
				if(m_state == ST_PROGRESS) {
					m_state = ST_PAUSED;
				}
				return;
			}
			if(m_state == ST_PAUSED) {
				m_state = ST_PROGRESS;
			}
		}
		
		private void CreateActorsWave(List<DataWaveField> dtFields, float pos_z) {
			BonusObject actor;
			for(int i = 0; i < dtFields.Count; i++) {
				actor = CreateActor(dtFields[i], pos_z);
				if(actor != null) {
					m_levelRef.AddActor(actor);
				}
			}
		}
		
		private BonusObject CreateObject(float x, float y, float z, BonusObjectData dtBonus) {
			// Data types other than item or solid produce no object.
			if(dtBonus.strType == BonusObjectData.TYPE_ITEM) {
				return new BonusItem(m_gameRef, m_levelRef, x, y, z, dtBonus);
			}
			else if(dtBonus.strType == BonusObjectData.TYPE_SOLID) {
				return new BonusBlock(m_gameRef, m_levelRef, x, y, z, dtBonus);
			}

			return null;
		}
		
		private BonusObject CreateActor(DataWaveField dtField, float pos_z) {
			// The x places the object at the centre of its column, shifted by 118 and by the
			// field's own offset; e.g. column 1 gives 1.5 times the column width minus 118 plus
			// offsetX.
			float posX = LevelBonus.COLUMN_WORLD_WIDTH * (dtField.column + 0.5f) - 118.0f + dtField.offsetX;
			float posY = dtField.offsetY;
			BonusObjectData bonusData = GameDemo.settings.GetBonusObjectData(dtField.strId);
			if(bonusData != null) {
				return CreateObject(posX, posY, pos_z, bonusData);
			}
			// An unknown id is reported and returns null, which CreateActorsWave skips.
			Obnotia.Core.SApplication.Error("WaveManager::createActor() -  Type actor unknown: '" + dtField.strId + "'");
			return null;
		}
	
		public void Update(float dt)  	{
			switch(m_state) {
				case ST_PROGRESS:
					if(!m_isCreationCompleted) {
						m_zLimit = m_levelRef.player.z + m_levelRef.visibilityLimit;
						// Several waves can spawn in one frame when a jump in z or a long
						// visibility limit brings them all in range.
						while(!m_isCreationCompleted && m_dtWaves[m_nextIndex].pos_z <= m_zLimit) {
							CreateActorsWave(m_dtWaves[m_nextIndex].dataFields, m_dtWaves[m_nextIndex].pos_z);
							// m_nextIndex stays on the last wave so the completion check below
							// compares against its z.
							if(m_nextIndex + 1 >= m_dtWaves.Length) {
								m_isCreationCompleted = true;
							}
							else {
								m_nextIndex++;
							}
						}
					}
					else {
						// Completion fires once the player passes the last wave's z, not when its
						// objects are collected.
						if(m_levelRef.player.z >= m_dtWaves[m_nextIndex].pos_z) {
							m_levelRef.OnWaveCompleted();
							m_state = ST_END;
						}
					}
					break;
			}
		}
		
		public void Free() {
			m_levelRef = null;
			m_gameRef = null;

			for(int i = m_dtWaves.Length - 1; i >= 0; i--) {
				m_dtWaves[i].Free();
				m_dtWaves[i] = null;
			}
			m_dtWaves = null;
		}
		
	}
}
