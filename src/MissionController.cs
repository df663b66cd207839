using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// The mission is how many eighths the snake must grow from startValue, the size when it began.
/// </summary>
public class MissionController : MonoBehaviour
{
    public int mission;
    public int startValue;

    /// <summary>
    /// The level's missions to draw from: 1 to 8, and on Hard also 12 and 16.
    /// </summary>
    public List<int> missions = new List<int>();

    public TextMeshProUGUI text;

    // Drawn before Snake.Start reads the mission.
    void Awake() {
        NextMission();
    }

    void NextMission() {
        mission = missions[Random.Range(0, missions.Count)];
    }

    /// <summary>
    /// Right while the growth stays within the mission; reaching it exactly starts the next one.
    /// </summary>
    public bool CheckMission(int newValue) {
        if (CheckOldSize(newValue)) {
            return false;
        }
        if (newValue - startValue == mission) {
            startValue = newValue;
            NextMission();
        }
        UpdateMTotal(newValue);
        return true;
    }

    public bool CheckOldSize(int newValue) {
        return newValue - startValue > mission;
    }

    public void UpdateMTotal(int size) {
        text.text = string.Format("{0}/{1}", size - startValue, mission);
    }
}
