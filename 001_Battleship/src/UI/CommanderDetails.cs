/*
 * Fills a commander detail panel from a commander id and a game mode. ShowDetails stores the
 * selection in the m_ fields and loads the matching fleet descriptor. For a non-null id, it then
 * refreshes the labels, sprites, fleet preview and buttons. The private helpers read only that
 * stored state, so ShowDetails must run before CommanderSelected. Base preview sprites are kept in
 * a per-instance cache until Cleanup empties it.
 */
using System;
using System.Collections.Generic;
using Battleship.Data;
using Battleship.Data.Descriptor;
using Battleship.Style;
using Battleship.UI.Elements;
using I2.Loc;
using FENLEREN.Purchasing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	public class CommanderDetails : MonoBehaviour
	{	
		[SerializeField]
		private TextMeshProUGUI m_CommanderNameLabel;

		[SerializeField]
		private TextMeshProUGUI m_SpecialAbilityLabel;

		[SerializeField]
		private TextMeshProUGUI m_SpecialAbilityDescriptionLabel;

		[SerializeField]
		private TextMeshProUGUI m_GamesPlayedLabel;

		[SerializeField]
		private TextMeshProUGUI m_GamesWonLabel;

		[SerializeField]
		private Image m_SpecialAbilityIcon;

		[SerializeField]
		private Image m_FleetBackgroundShips;

		[SerializeField]
		private Image m_CommanderPreview;

		[SerializeField]
		private Transform m_FleetPreviewContainer;

		[SerializeField]
		private Button m_ChangeCommanderButton;

		[SerializeField]
		private Button m_PurchaseCommanderButton;

		[SerializeField]
		private GameObject m_ProgressLockedWarning;

		[SerializeField]
		private FleetPreview m_FleetPreview;

		/// <summary>
		/// Set by ShowDetails and read by every helper. _UpdateChanging calls ToLower on it, so
		/// CommanderSelected throws a NullReferenceException if no non-null id has been shown yet.
		/// </summary>
		private string m_CurrentCommander;
		private bool m_CurrentFleetLocked;
		private bool m_IsLocalPlayer;
		private EGameMode m_GameMode;
		private FleetDesc m_FleetDesc;

		/// <summary>
		/// Base preview sprites keyed "&lt;commander&gt;_BASE". A null load result is stored too,
		/// so later lookups for that key skip loading and go straight to the fallback avatar.
		/// </summary>
		Dictionary<string, Sprite> m_CachedPreviews = new Dictionary<string, Sprite>();

		#region PUBLIC_METHODS

		public void ShowDetails(string commanderId, EGameMode gameMode, bool isLocalPlayer, bool locked = false)
		{
			m_CurrentCommander = commanderId;
			m_GameMode = gameMode;
			m_CurrentFleetLocked = locked;
			m_IsLocalPlayer = isLocalPlayer;

			// In Classic mode the fleet id gets a "_CLA" suffix, so commander "ENG" loads fleet
			// "ENG_CLA"; other modes use the commander id itself.
			string targetFleetId = m_CurrentCommander;
			if (m_GameMode == EGameMode.Classic)
			{
				targetFleetId += "_CLA";
			}

			// This runs before the null check below, so a descriptor is requested even when
			// commanderId is null.
			m_FleetDesc = DataStore.LoadFleetDesc(targetFleetId);

			m_SpecialAbilityIcon.gameObject.SetActive(m_GameMode != EGameMode.Classic);
			m_SpecialAbilityLabel.gameObject.SetActive(m_GameMode != EGameMode.Classic);

			if (m_CurrentCommander != null)
			{
				_UpdateDetails();
				_UpdateFleetPreview();
				// Passing true hides the change button while details are shown; CommanderSelected
				// passes false to bring it back.
				_UpdateChanging(true);
			}
		}

		public void CommanderSelected()
		{
			_UpdateChanging(false);
		}

		private void _UpdateFleetPreview()
		{ 
			m_FleetPreview.Init(m_FleetDesc);
		}

		private void _UpdateDetails()
		{
			// Update special ability.
			m_CommanderNameLabel.text = Utils.GetTranslation("General/Commander/" + m_CurrentCommander.ToUpper(), false);

			// When no ability is found, a warning is logged only outside Classic mode, because the
			// ability widgets are hidden in Classic.
			AbilityDesc ability = Utils.GetSpecialAbilityFromFleetDescriptor(m_FleetDesc);
			if (ability != null)
			{
				m_SpecialAbilityLabel.text = Utils.GetTranslation(string.Format("General/Ability/{0}", ability.name), false);
				if (m_SpecialAbilityDescriptionLabel != null)
				{
					m_SpecialAbilityDescriptionLabel.text = Utils.GetSpecialAbilityDescription(ability, "CommanderSelection");
				}
				// The icon key joins the side and the ability id: "IconPlayer" plus the id for the
				// local player, "IconOpponent" plus the id otherwise.
				m_SpecialAbilityIcon.sprite = ResourceManager.LoadAbilityTexture(string.Format("Icon{0}{1}", m_IsLocalPlayer ? "Player" : "Opponent", ability.id), ability.id, "frontend");
			}
			else if(m_GameMode != EGameMode.Classic)
			{
				FENLEREN.Debugging.M.LogWarningF("UI.CommanderDetails", "Error loading special ability details for fleet {0}", m_FleetDesc.id);
			}

			// Update stats
			if (m_GamesPlayedLabel != null)
			{
				int gamesPlayed = FENLEREN.Singleton<AppController>.Instance.User.stats.GetTotal(m_CurrentCommander, UserStats.EUserStat.GamesPlayed);
				// A total of -1 is displayed as 0. The games-won stat below is handled the same
				// way.
				if (gamesPlayed == -1)
				{
					gamesPlayed = 0;
				}

				m_GamesPlayedLabel.text = gamesPlayed.ToString();
			}

			if (m_GamesWonLabel != null)
			{
				int gamesWon = FENLEREN.Singleton<AppController>.Instance.User.stats.GetTotal(m_CurrentCommander, UserStats.EUserStat.GamesWon);

				if (gamesWon == -1)
				{
					gamesWon = 0;
				}

				m_GamesWonLabel.text = gamesWon.ToString();
			}

			// Update sprites
			m_FleetBackgroundShips.sprite = ResourceManager.LoadCommanderBackgroundTexture(string.Format("{0}_BACKGROUND", m_CurrentCommander), m_CurrentCommander, "frontend");
			string cacheKey = string.Format("{0}_BASE", m_CurrentCommander);

			Sprite currentSprite = null;
			try
			{
                // TryGetValue sets currentSprite to null on a miss, so only a successful load
                // replaces it.
                if(!m_CachedPreviews.TryGetValue(cacheKey, out currentSprite))
                {
                    currentSprite = ResourceManager.LoadCommanderBaseTexture(cacheKey, m_CurrentCommander, "frontend");
					m_CachedPreviews.Add(cacheKey, currentSprite);
                }
			}
			catch(Exception e)
			{
				// If loading throws, currentSprite stays null and the fallback avatar is used.
				// Nothing is cached for the key, so the load is tried again on the next call.
				FENLEREN.Debugging.M.LogErrorF("UI.CommanderDetails", "Error while checking cached resources: {0}", e.Message);
			}

			m_CommanderPreview.sprite = currentSprite != null ? currentSprite : ResourceManager.LoadCommanderTexture("ENG_AVATAR", "ENG", "frontend");

			// Visual priority
			m_CommanderPreview.GetComponent<UnityEngine.UI.Extensions.SoftMaskScript>().GrayscaleAmount = m_CurrentFleetLocked ? 1 : 0;
			// Locked fleets are drawn fully grayscale (1) and unlocked ones in colour (0). Both
			// images need a SoftMaskScript component, or GetComponent returns null and the
			// assignment throws.
			m_FleetBackgroundShips.GetComponent<UnityEngine.UI.Extensions.SoftMaskScript>().GrayscaleAmount = m_CurrentFleetLocked ? 1 : 0;
		}

		private void _UpdateChanging(bool isChanging)
		{
			// The store id is built in lower case, e.g. commander "ENG" becomes "commander_eng".
			string sku = "commander_" + m_CurrentCommander.ToLower();

			if (m_PurchaseCommanderButton != null)
			{
				m_PurchaseCommanderButton.gameObject.SetActive(m_CurrentFleetLocked);

				if (m_CurrentFleetLocked)
				{
					// The price text must sit on the purchase button's first child.
					TextMeshProUGUI btnPriceLabel = m_PurchaseCommanderButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
					ProductMetadata metadata = FENLEREN.Singleton<IAPController>.Instance.GetProductMetadata(sku);
					btnPriceLabel.text = FENLEREN.Singleton<IAPController>.Instance.GetLocalizedPriceString(metadata);
				}
			}

			if (m_ChangeCommanderButton != null)
			{
				m_ChangeCommanderButton.gameObject.SetActive(!isChanging);
			}
		}

		/// <summary>
		/// Empties the preview cache, so the next ShowDetails loads base sprites from
		/// ResourceManager again.
		/// </summary>
		public void Cleanup()
		{
			m_CachedPreviews.Clear();
		}
		#endregion
	}
}
