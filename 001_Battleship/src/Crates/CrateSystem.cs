/*
 * Opens loot crates. The first open loads every crate metadata asset from the crates_metadata
 * bundle into a dictionary keyed by crate type. Each open then draws blueprint pieces through
 * BlueprintSystem and hands them to the user, returning whatever RewardBlueprintPieces returns.
 */
using FENLEREN;
using FENLEREN.AssetBundles;
using FENLEREN.Debugging;
using FENLEREN.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using Battleship.Blueprints;
using Battleship.Data;
using Battleship.Data.Provider;
using Battleship.GameSparks;

namespace Battleship.Crates
{
    public static class CrateSystem
    {
        #region Member Fields
        private static bool m_Loaded;
        private static Dictionary<ECRATE, CrateMetadata> m_CrateMetadata;
        #endregion

        #region Private Methods
        private static void _LoadCrateMetadata()
        {
            M.Log("CrateSystem", "_LoadCrateMetadata");
            m_CrateMetadata = new Dictionary<ECRATE, CrateMetadata>();

            var metadata = AssetBundleManager.Instance.LoadBundle("crates_metadata").LoadAllAssets<CrateMetadata>();
            for(int i = 0; i < metadata.Length; ++i)
            {
                metadata[i].Print();
                // Dictionary.Add throws if two assets share a crate type.
                m_CrateMetadata.Add(metadata[i].crateType, metadata[i]);
            }

            // Set only after every asset is added, so a failed load runs again on the next open
            // with a fresh dictionary.
            m_Loaded = true;
        }
        #endregion

        #region Public Methods
        public static object OpenCrate(ECRATE crateType, string commander = "all")
        {
            M.Log("CrateSystem", "OpenCrate: " + crateType + " # " + commander);
            if (!m_Loaded)
            {
                _LoadCrateMetadata();
            }

            // Indexing throws KeyNotFoundException for a crate type that has no metadata asset.
            var blueprint    = BlueprintSystem.GenerateBlueprintPieces(m_CrateMetadata[crateType], commander);
            var wrapper      = AppController.Instance.User.RewardBlueprintPieces(blueprint);

            return wrapper;
        }
    }
    #endregion
}
