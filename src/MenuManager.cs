/*
 * Runs the level menu. On its first frame it loads the player's data or creates new data, then
 * reads the ending texts and task lines and locks the level buttons. Choosing a level clears the
 * shown card and starts that level.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    public GameManager gameManager;
    public GameObject warningSign;
    public Button[] levelButtons;
    public string language = "en";
    public string[] levelTasks;

    void Start()
    {
        if (!gameManager.LoadGame())
        {
            gameManager.playerData = new PlayerData { dataExists = true };
        }
        gameManager.GetEndingTexts(language);
        levelTasks = ((TextAsset)Resources.Load("Text/" + language + "/tasks")).text.Trim().Split('\n');
        DisplayLevels();
    }

    /// <summary>
    /// A level opens when the one before is completed; past the free levels, only with the full version
    /// </summary>
    public void DisplayLevels()
    {
        PlayerData data = gameManager.playerData;
        for (int i = 0; i < levelButtons.Length; i++)
        {
            // With levelsCompleted 0 and one free level, only button 0 (level 1) opens.
            levelButtons[i].interactable = i <= data.levelsCompleted && (i < gameManager.levelsAvailableFree || data.fullVersion);
        }
    }

    public void ChooseLevel(int level)
    {
        Destroy(GameObject.Find("Card(Clone)"));
        gameManager.menuPanel.SetActive(false);
        gameManager.StartLevel(level);
    }
}
