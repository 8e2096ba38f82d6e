/*
 * Holds one character's changing combat status: health, shield, the perk and glitch counters, and
 * upgrade values copied once from PlayerUpgrades in the constructor, so later upgrade changes do
 * not reach an existing instance. Glitch and perk progress are private enum states that change
 * only through the methods below and are exposed as booleans and name strings.
 */
using UnityEngine;

namespace Game
{
	/// <summary>
	/// Player initial state with upgrades.
	/// </summary>
	public class PlayerState
	{
		// from upgrade
		private float m_hitDamage;
		private float m_hitCooldown;
		private float m_perkTime;
		private float m_glitchDamage;
		private float m_goodGlitchProbability;

		// player related status
		public int shield;
		public float health;

		// g-meter counters
		public float perkCounter;
		public float glitchCounter;

		public float hitDamage		{ get { return m_hitDamage; } }
		public float hitCooldown	{ get { return m_hitCooldown; } }
		public float perkTime			{ get { return m_perkTime; } }
		public float goodGlitchDamage	{ get { return m_glitchDamage; } }
		public float goodGlitchProbability	{ get { return m_goodGlitchProbability; } }

		private GlitchState m_glitchState;

		/// <summary>
		/// True for either active glitch but false for GOOD_READY, which only marks that a good
		/// glitch may start.
		/// </summary>
		public bool glitchActive { get { return m_glitchState == GlitchState.GOOD_ACTIVE || m_glitchState == GlitchState.BAD_ACTIVE; } }
		public bool readyForGoodGlitch { get { return m_glitchState == GlitchState.GOOD_READY; } }
		public string glitchState {
			get {
				switch (m_glitchState) {
					case GlitchState.BAD_ACTIVE:		return "BAD_ACTIVE";
					case GlitchState.GOOD_ACTIVE:		return "GOOD_ACTIVE";
					case GlitchState.GOOD_READY:		return "GOOD_READY";
					default:												return "NONE";
				}
			}
		}

		private PerkState m_perkState;

		public bool perkEnabled { get { return m_perkState == PerkState.ENABLED; } }
		public bool perkIncomplete { get { return m_perkState == PerkState.INCOMPLETE; } }
		public bool perkActive { get { return m_perkState == PerkState.ACTIVE; } }
		public string perkState {
			get {
				switch (m_perkState) {
					case PerkState.ENABLED:		return "ENABLED";
					case PerkState.ACTIVE:		return "ACTIVE";
					default:											return "INCOMPLETE";
				}
			}
		}

		private enum GlitchState
		{
			NONE,
			BAD_ACTIVE,
			GOOD_READY,
			GOOD_ACTIVE
		}

		private enum PerkState
		{
			INCOMPLETE,
			ENABLED,
			ACTIVE
		}

		/// <summary>
		/// Each upgrade property reads stats[level-1], so every skill level in upgrades must
		/// already be valid when this runs.
		/// </summary>
		public PlayerState(float initHealth, PlayerUpgrades upgrades)
		{
			health = initHealth;

			shield = upgrades.shieldValue;
			m_hitDamage = upgrades.damageValue;
			m_hitCooldown = upgrades.cooldownValue;
			m_perkTime = upgrades.perkTime;
			m_goodGlitchProbability = upgrades.goodGlitchProbability;
			m_glitchDamage = upgrades.goodGlitchDamage;

			perkCounter = 0f;
			glitchCounter = 0f;

			m_glitchState = GlitchState.NONE;
			m_perkState = PerkState.INCOMPLETE;
		}

		/// <summary>
		/// None of the glitch or perk methods checks the current state, so any state can move
		/// straight to any other.
		/// </summary>
		public void SetReadyForGoodGlitch()
		{
			m_glitchState = GlitchState.GOOD_READY;
		}

		public void ActivateGoodGlitch()
		{
			m_glitchState = GlitchState.GOOD_ACTIVE;
		}

		public void ActivateBadGlitch()
		{
			m_glitchState = GlitchState.BAD_ACTIVE;
		}

		public void ResetGlitches()
		{
			m_glitchState = GlitchState.NONE;
		}

		/// <summary>
		/// Deactivating goes back to INCOMPLETE, not ENABLED, so EnablePerk must run again before
		/// the perk counts as enabled.
		/// </summary>
		public void ActivatePerk(bool activate)
		{
			m_perkState = activate? PerkState.ACTIVE : PerkState.INCOMPLETE;
		}

		public void EnablePerk()
		{
			m_perkState = PerkState.ENABLED;
		}
	}
}
