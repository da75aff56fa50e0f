// Stand-in for Rewired's UserDataStore and its PlayerPrefs implementation (saving and loading the players' controller maps), plus the InputManager boot component, so the game's saved bindings work outside the engine.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Rewired
{
    /// <summary>Saves and loads the players' controller maps.</summary>
    public abstract class UserDataStore
    {
        public abstract void Save();
        public abstract void Load();
        public abstract void SaveControllerData(int playerId, ControllerType controllerType, int controllerId);
        public abstract void LoadControllerData(int playerId, ControllerType controllerType, int controllerId);

        public void SaveControllerData(ControllerType controllerType, int controllerId)
        {
            foreach (Player p in ReInput.players.AllPlayers) SaveControllerData(p.id, controllerType, controllerId);
        }

        public void LoadControllerData(ControllerType controllerType, int controllerId)
        {
            foreach (Player p in ReInput.players.AllPlayers) LoadControllerData(p.id, controllerType, controllerId);
        }
    }

    /// <summary>The boot component of the input system; ReInput is ready as soon as this wakes (or on first use).</summary>
    [AddComponentMenu("")]
    public class InputManager : MonoBehaviour
    {
        private void Awake()
        {
            if (!ReInput.isReady) Debug.LogError("Rewired: input system failed to start.");
        }
    }
}

namespace Rewired.Data
{
    /// <summary>
    /// Keeps each controller map in PlayerPrefs under "RewiredMap|player|controllerType|controllerId|category|layout",
    /// as lines of "actionId,elementType,elementIdentifierId,keyCode,axisRange,axisContribution".
    /// </summary>
    public class UserDataStore_PlayerPrefs : UserDataStore
    {
        public override void Save()
        {
            foreach (Player p in ReInput.players.AllPlayers)
                foreach (Controller c in p.controllers.Controllers) SaveControllerData(p.id, c.type, c.id);
            PlayerPrefs.Save();
        }

        public override void Load()
        {
            foreach (Player p in ReInput.players.AllPlayers)
                foreach (Controller c in p.controllers.Controllers) LoadControllerData(p.id, c.type, c.id);
        }

        public override void SaveControllerData(int playerId, ControllerType controllerType, int controllerId)
        {
            Player p = ReInput.players.GetPlayer(playerId);
            if (p == null) return;
            foreach (ControllerMap map in p.controllers.maps.GetMaps(controllerType, controllerId))
            {
                StringBuilder sb = new StringBuilder();
                foreach (ActionElementMap m in map.AllMaps)
                    sb.Append(string.Join(",", m.actionId, (int)m.elementType, m.elementIdentifierId, (int)m.keyCode, (int)m.axisRange, (int)m.axisContribution)).Append('\n');
                PlayerPrefs.SetString(Key(playerId, map), sb.ToString());
            }
        }

        public override void LoadControllerData(int playerId, ControllerType controllerType, int controllerId)
        {
            Player p = ReInput.players.GetPlayer(playerId);
            if (p == null) return;
            foreach (ControllerMap map in p.controllers.maps.GetMaps(controllerType, controllerId))
            {
                string key = Key(playerId, map);
                if (!PlayerPrefs.HasKey(key)) continue;
                List<ElementAssignment> loaded = new List<ElementAssignment>();
                foreach (string line in PlayerPrefs.GetString(key).Split('\n'))
                {
                    string[] f = line.Split(',');
                    if (f.Length != 6) continue;
                    int[] v = new int[6];
                    bool ok = true;
                    for (int i = 0; i < 6 && ok; i++) ok = int.TryParse(f[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out v[i]);
                    if (!ok) continue;
                    loaded.Add(new ElementAssignment { actionId = v[0], elementType = (ControllerElementType)v[1], elementIdentifierId = v[2], keyboardKey = (KeyCode)v[3], axisRange = (AxisRange)v[4], axisContribution = (Pole)v[5] });
                }
                map.ClearElementMaps();
                foreach (ElementAssignment a in loaded) map.ReplaceOrCreateElementMap(a);
            }
        }

        private static string Key(int playerId, ControllerMap map)
        {
            return string.Join("|", "RewiredMap", playerId, (int)map.controllerType, map.controllerId, map.categoryName, map.layoutName);
        }
    }
}
