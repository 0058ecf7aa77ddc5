/*
 * Runs a card-swiping game in Unity in which each card offers two choices that shift four stats
 * (success, morale, money and energy), each kept between 0 and 100. StartLevel resets the stats,
 * builds a Deck and shows the first card. A swipe coroutine then applies the chosen effects,
 * animates the card off screen and checks for game over; only if the game goes on does it run the
 * choice's answer tags and call DrawCard to move to the next card. Card tags can ban, enable, lock
 * or count down other cards. Progress in playerData is written to a local binary file whenever a
 * card is shown, and it is also sent to the server when a level or the game ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class GameManager : MonoBehaviour
{
    public Deck deck;
    public CharacterTest test;
    public Animator UIAnim;
    public GameObject card;
    public GameObject balancer;
    public GameObject gameover;
    public GameObject buttonPanel;
    public GameObject menuPanel;
    public Purchaser store;
    public MenuManager menuManager;
    public ServerHandler server;
    public Image gameoverImage;
    public Text taskText;
    public Text taskTitle;
    public Text balancerCount;
    public Text gameoverText;
    public Transform canvas;
    public Transform cardPanel;

    public Image success;
    public Image morale;
    public Image money;
    public Image energy;
    /// <summary>
    /// These four-element arrays follow the stat order used throughout: 0 success, 1 morale, 2
    /// money, 3 energy, which matches the order of a choice's choiceEffects.
    /// </summary>
    public Animator[] changeAnims = new Animator[4];
    public Animator[] indicatorAnims = new Animator[4];
    public GameObject[] indicators = new GameObject[4];
    public GameObject[] warnings = new GameObject[4];

    public Dictionary<int, string> levelDict = new Dictionary<int, string>();
    /// <summary>
    /// Holds the four stats by name; StartLevel rebuilds it, UpdateStats changes it, and ShowStats
    /// and CheckGameOver read it.
    /// </summary>
    public Dictionary<string, float> stats = new Dictionary<string, float>();
    /// <summary>
    /// Maps a screen name such as FINISH_LEVEL or MONEY_LOW to its upper-cased ending text, filled
    /// by GetEndingTexts and read by ShowGameOver.
    /// </summary>
    public Dictionary<string, string> endingtexts = new Dictionary<string, string>();

    System.Random rnd = new System.Random();

    /// <summary>
    /// busy is true while a swipe coroutine runs; balancerOpen makes swipes act on the balancer
    /// card instead of the current card.
    /// </summary>
    [HideInInspector]
    public bool busy, balancerOpen, answerDisplayed;
    public bool debugMode;

    public string startingPassage = "1";
    public string gameVersion;
    public float startingStatAmount = 50f;
    /// <summary>
    /// With the default of 5, ShowGameOver compares the level against 6 to send players without the
    /// full version back to the level menu.
    /// </summary>
    public int levelsAvailableFree = 5;
    public PlayerData playerData;

    public void StartLevel(int level)
    {
        // Each new level starts every stat at startingStatAmount, for example 50, which puts every
        // bar at half and clear of the warning bands.
        stats = new Dictionary<string, float>
        {
            {"success", startingStatAmount },
            {"morale", startingStatAmount },
            {"money", startingStatAmount },
            {"energy", startingStatAmount }
        };
        // Level numbers start at 1 but deck names start at 0, so level 1 loads the deck "CEO0".
        deck = new Deck(menuManager.language, "CEO"+(level - 1));

        balancerCount.text = playerData.balancersInInventory.ToString();

        deck.currentCard = deck.cardDict[startingPassage];

        DisplayTask(deck.level);
        ShowStats();

        DisplayCard(deck.currentCard);

        
    }


    public void DrawCard(string destination)
    {
        // Unity names instantiated copies with a "(Clone)" suffix, so this removes the card shown
        // before; the indicators are cleared with it.
        Destroy(GameObject.Find("Card(Clone)"));
        for (int i = 0; i < 4; i++)
        {
            indicators[i].SetActive(false);
        }

        Card selectedCard = deck.currentCard;

        // Closes the balancer and shows the current card again
        if (balancerOpen)
        {
            destination = selectedCard.cardTitle;
            balancerOpen = false;

            DisplayCard(deck.currentCard);

            return;
        }
        // Pick a random card
        else if (destination == "$room")
        {
            CardRandomPick(selectedCard, destination);
        }
        else
        {
            deck.currentCard = deck.cardDict[destination];
        }


        // CheckLevelEnd saves locally and uploads playerData whenever it reports an end. The level
        // counter goes up before ShowGameOver so that it restarts on the next level.
        if (CheckLevelEnd(deck.currentCard.cardTitle) == "levelfinished")
        {
            deck.level++;
            StartCoroutine(ShowGameOver("FINISH_LEVEL"));
            return;
        }

        if (CheckLevelEnd(deck.currentCard.cardTitle) == "gamefinished")
        {
            StartCoroutine(ShowGameOver("FINISH_GAME"));
            return;
        }

        // drawNumber is raised before the tags run, so a trigger tag compares its values against
        // the count that includes this draw.
        deck.currentCard.drawNumber++;
        foreach (string tag in deck.currentCard.cardTags)
        {
            ApplyCardTags(deck.currentCard, tag);
        }

        
        DisplayCard(deck.currentCard);
    }

    public void CardRandomPick(Card selectedCard, string destination)
    {
        // Allows the random pick to skip one card by the same character as the current card; the
        // skipped link stays in the list and can come up again.
        int exceptions = 1;
        List<string> randomLinks = new List<string>(selectedCard.cardRandomLinks);
        while (true)
        {
            int size = randomLinks.Count;
            // When every link has been removed, the method returns without changing
            // deck.currentCard, so DrawCard goes on with the same card.
            if (size == 0) return;

            int randomint = rnd.Next(size);

            destination = randomLinks[randomint];


            if (deck.cardDict.ContainsKey(destination))
            {
                // Any link that is disabled, used up (count 0 or less), the card itself or still
                // locked is removed so that it cannot be drawn again in this pick.
                if (deck.cardDict[destination].disabled ||
                    deck.cardDict[destination].count <= 0 ||
                    selectedCard.cardTitle == deck.cardDict[destination].cardTitle ||
                    deck.cardDict[destination].locked > 0)
                {
                    randomLinks.Remove(destination);
                    continue;
                }
            }
            else
            {
                randomLinks.Remove(destination);
                continue;
            }


            if (deck.cardDict[destination].cardCharacter == deck.currentCard.cardCharacter && exceptions > 0)
            {
                exceptions--;
                continue;
            }

            deck.currentCard = deck.cardDict[destination];
            break;
        }

        
    }

    public void DisplayCard(Card selectedCard)
    {
        GameObject displayedCard = Instantiate(card, cardPanel);

        if (deck.currentCard.cardTitle.StartsWith("tutorial"))
        {
            displayedCard.AddComponent<Tutorial>();
        }

        // Records each card title once per level in playerData.cardsOpened, creating the list the
        // first time a level is seen.
        if (!playerData.cardsOpened.ContainsKey(deck.level))
        {
            playerData.cardsOpened[deck.level] = new List<string>();
        }
        if (!playerData.cardsOpened[deck.level].Contains(selectedCard.cardTitle))
        {
            playerData.cardsOpened[deck.level].Add(selectedCard.cardTitle);
        }

        Image cardImage = displayedCard.transform.Find("CardImage").GetComponent<Image>();
        cardImage.sprite = selectedCard.cardImage;
        cardImage.preserveAspect = true;

        Text cardText = displayedCard.transform.Find("CardText").GetComponent<Text>();
        cardText.text = selectedCard.cardText.Trim();

        Text characterText = displayedCard.transform.Find("Character").GetComponent<Text>();
        characterText.text = selectedCard.cardCharacter;

        // Every card shown overwrites the local save file.
        SaveLocally();
    }

    /// <summary>
    /// Tags use the form name.argument. For example, "ban.A+B" disables cards A and B, "enable.A"
    /// clears the disabled flag again, "unlock.A" lowers A's lock by one down to 0, and "modify.x"
    /// passes "x" to the deck. Any exception, such as a missing card or a missing dot, is caught
    /// and logged with the tag and card title, and the tag is then ignored.
    /// </summary>
    public void ApplyCardTags(Card card, string tag)
    {
        try
        {
            if (tag.StartsWith("ban"))
            {
                var split = tag.Split('.')[1].Split('+');
                foreach (var ban in split)
                {
                    deck.cardDict[ban].disabled = true;
                }
            }
            else if (tag.StartsWith("enable"))
            {
                var split = tag.Split('.')[1].Split('+');
                foreach (var enable in split)
                {
                    deck.cardDict[enable].disabled = false;
                }
            }
            else if (tag.StartsWith("count"))
            {
                card.count--;
            }
            else if (tag.StartsWith("unlock"))
            {
                var unlockTitle = tag.Split('.')[1];

                if (deck.cardDict[unlockTitle].locked > 0)
                {
                    deck.cardDict[unlockTitle].locked--;
                }
            }
            else if (tag.StartsWith("modify"))
            {
                var command = tag.Substring(7);
                deck.ModifyCurrentCard(command);
            }
            else if (tag.StartsWith("trigger"))
            {
                // Each trigger key is itself a tag string and runs again through this method when
                // its value equals the card's current drawNumber.
                foreach (string key in card.triggerDict.Keys)
                {
                    if (card.triggerDict[key] == card.drawNumber)
                    {
                        ApplyCardTags(card, key);
                    }
                }
            }
        }
        catch (Exception)
        {
            string errstr = string.Format("Faulty tag {1} detected on card {0}", card.cardTitle, tag);
            Debug.Log(errstr);
        }
    }


    public void DisplayAnswer(int choice)
    {
        Transform displayedCard = cardPanel.Find("Card(Clone)").transform;

        Text cardAnswer = displayedCard.Find("CardAnswer").GetComponent<Text>();
        Choice selected;
        if (balancerOpen)
        {
            // While the balancer is open, the answer and indicators come from the balancer card's
            // choices rather than the current card's.
            selected = deck.buyBalancer.cardChoices[choice];
        }
        else
        {
            selected = deck.currentCard.cardChoices[choice];
        }

        cardAnswer.text = selected.choiceAnswer;
        cardAnswer.gameObject.SetActive(true);

        for (int i = 0; i < 4; i++)
        {
            // An indicator lights only for a stat that this choice changes, whatever the sign of
            // the change.
            if (selected.choiceEffects[i] != 0)
            {
                indicators[i].SetActive(true);
            }
        }

        float y = cardAnswer.gameObject.transform.localPosition.y;
        // Choice 1 is the right swipe, so its answer is placed at x = 120; choice 0 goes to x =
        // -120.
        if (choice == 1)
        {
            cardAnswer.gameObject.transform.localPosition = new Vector3(120f, y, 0f);
        }
        else
        {
            cardAnswer.gameObject.transform.localPosition = new Vector3(-120f, y, 0f);
        }
        
    }

    public void HideAnswer()
    {
        Transform displayedCard = cardPanel.Find("Card(Clone)").transform;

        Text cardAnswer = displayedCard.Find("CardAnswer").GetComponent<Text>();

        cardAnswer.text = string.Empty;
        cardAnswer.gameObject.SetActive(false);


        // On the card titled tutorial3, the stat indicators stay visible after the answer is
        // hidden.
        if (deck.currentCard.cardTitle != "tutorial3")
        {
            for (int i = 0; i < 4; i++)
            {
                indicators[i].SetActive(false);
            }
        }
    }

    public void UpdateStats(int choice)
    {
        short[] effects = deck.currentCard.cardChoices[choice].choiceEffects;

        // Effects are added in stat order; for example, money at 50 with an effect of -15 becomes
        // 35, and its bar fills to 0.35.
        stats["success"] += effects[0];
        stats["morale"] += effects[1];
        stats["money"] += effects[2];
        stats["energy"] += effects[3];

        ShowStats();

        foreach (GameObject indicator in indicators)
        {
            indicator.SetActive(false);
        }
        StatColorChange(choice);
    }

    public void StatColorChange(int choice)
    {
        short[] effects = deck.currentCard.cardChoices[choice].choiceEffects;

        for (int i = 0; i < 4; i++)
        {
            // A zero effect fires neither animation trigger.
            if (effects[i] > 0)
            {
                changeAnims[i].SetTrigger("statIncrease");
            }
            else if (effects[i] < 0)
            {
                changeAnims[i].SetTrigger("statDecrease");
            }
        }
    }
    public void ShowStats()
    {
        // Bars use a 0 to 100 scale, so a stat of 50 fills half of its bar.
        success.fillAmount = stats["success"] / 100;
        morale.fillAmount = stats["morale"] / 100;
        money.fillAmount = stats["money"] / 100;
        energy.fillAmount = stats["energy"] / 100;

        string[] statnames = { "success", "morale", "money", "energy" };

        for (int i = 0; i < 4; i++)
        {
            // A stat at 20 or below, or at 80 or above, shows a warning because it is within 20 of
            // ending the game at 0 or 100.
            if (stats[statnames[i]] <= 20f || stats[statnames[i]] >= 80f)
            {
                warnings[i].SetActive(true);
            }
            else
            {
                warnings[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Called when the card is swiped to the left
    /// </summary>
    /// <param name="cardImage">The card to be animated</param>
    /// <returns>Coroutine</returns>
    public IEnumerator SwipeLeft(Transform cardImage)
    {
        busy = true;

        // Stats change at the start of the swipe, so the bars update while the card is still
        // moving.
        if (!balancerOpen)
        {
            UpdateStats(0);
        }
        if (balancerOpen)
        {
            store.BuyBalancer();
        }

        // The card moves 15 units per step, so going from x = 0 to -600 takes 40 steps. A wait
        // shorter than one frame still resumes on the next frame, so this runs roughly one step
        // per frame.
        while (cardImage.localPosition.x > -600f)
        {
            cardImage.localPosition = new Vector2(cardImage.localPosition.x - 15f, cardImage.localPosition.y);
            yield return new WaitForSeconds(0.005f);
        }




        // Game over is checked before the answer tags and the next draw, so a losing swipe runs
        // neither.
        string screenToShow = CheckGameOver();
        if (screenToShow != string.Empty)
        {
            yield return new WaitForSeconds(0.5f);
            StartCoroutine(ShowGameOver(screenToShow));

            busy = false;
            yield break;
        }

        foreach(string tag in deck.currentCard.cardTags)
        {
            if (tag.StartsWith("answer1"))
            {
                // Drops the 8-character prefix "answer1." so that "answer1.ban.X" is applied as
                // "ban.X".
                string tagModified = tag.Substring(8);
                ApplyCardTags(deck.currentCard, tagModified);
            }
        }

        DrawCard(deck.currentCard.cardChoices[0].choiceDestination);
        busy = false;
    }

    /// <summary>
    /// Called when the card is swiped to the right
    /// </summary>
    /// <param name="cardImage">The card to be animated</param>
    /// <returns>Coroutine</returns>
    public IEnumerator SwipeRight(Transform cardImage)
    {
        busy = true;

        if (!balancerOpen)
        {
            UpdateStats(1);
        }

        while (cardImage.localPosition.x < 600f)
        {
            cardImage.localPosition = new Vector2(cardImage.localPosition.x + 15f, cardImage.localPosition.y);
            yield return new WaitForSeconds(0.005f);
        }



        string screenToShow = CheckGameOver();
        if (screenToShow != string.Empty)
        {
            yield return new WaitForSeconds(0.5f);
            StartCoroutine(ShowGameOver(screenToShow));
            busy = false;
            yield break;
        }

        foreach (string tag in deck.currentCard.cardTags)
        {
            if (tag.StartsWith("answer2"))
            {
                // Same prefix handling as the left swipe, for tags starting with "answer2".
                string tagModified = tag.Substring(8);
                ApplyCardTags(deck.currentCard, tagModified);
            }
        }

        DrawCard(deck.currentCard.cardChoices[1].choiceDestination);
        busy = false;
    }

    public string CheckGameOver()
    {
        foreach (string key in stats.Keys)
        {
            // The first stat found at 100 or more, or at 0 or less, decides the screen; for
            // example, energy at 0 returns "ENERGY_LOW". That name is used both as a sprite name
            // and as an endingtexts key.
            if (stats[key] >= 100f)
            {
                return key.ToUpper() + "_TOP";
            }
            else if (stats[key] <= 0f)
            {
                return key.ToUpper() + "_LOW";
            }
        }

        return string.Empty;
    }

    public string CheckLevelEnd(string cardTitle)
    {
        // A level ends when a card titled END is reached. levelsCompleted only ever goes up, so
        // replaying an earlier level leaves it unchanged.
        if (cardTitle == "END")
        {
            if(deck.level > playerData.levelsCompleted)
            {
                playerData.levelsCompleted = deck.level;
            }
            SaveLocally();
            server.SaveUserData(playerData);
            return "levelfinished";
        }
        else if (deck.currentCard.cardTitle == "GAMEEND")
        {
            SaveLocally();
            server.SaveUserData(playerData);
            return "gamefinished";
        }
        return "none";
    }

    public IEnumerator ShowGameOver(string imageName)
    {
        GameObject displayedCard = cardPanel.Find("Card(Clone)").gameObject;
        Destroy(displayedCard);


        // The screen sprite is loaded from Resources under Images/Screens using the same name that
        // keys endingtexts.
        gameoverImage.sprite = Resources.Load<Sprite>("Images/Screens/" + imageName);
        gameoverImage.preserveAspect = true;
        gameoverText.text = endingtexts[imageName];

        menuManager.warningSign.SetActive(false);


        gameover.SetActive(true);
        StartCoroutine(FadeIn(0.03f, gameover.GetComponent<Image>()));

        yield return new WaitForSeconds(0.6f);


        gameoverImage.gameObject.SetActive(true);
        StartCoroutine(FadeIn(0.03f, null, gameoverText));
        StartCoroutine(FadeIn(0.03f, gameoverImage));
        // Waits for a mouse click, or a touch that Unity reports as a click, before leaving the
        // screen.
        yield return new WaitUntil(() => (Input.GetMouseButtonDown(0) == true));

        if (imageName == "FINISH_GAME")
        {
            menuPanel.SetActive(true);
            menuManager.DisplayLevels();
        }
        else StartLevel(deck.level);

        StartCoroutine(FadeOut(0.03f, gameoverImage));
        StartCoroutine(FadeOut(0.03f, null, gameoverText));

        yield return new WaitForSeconds(0.6f);

        StartCoroutine(FadeOut(0.03f, gameover.GetComponent<Image>()));

        // If the player has finished the levels available without buying the full version, show the level menu
        if (deck.level == levelsAvailableFree + 1 && !playerData.fullVersion)
        {
            menuPanel.SetActive(true);
            menuManager.DisplayLevels();
            yield break;
        }


        yield return new WaitForSeconds(0.4f);
        gameoverImage.gameObject.SetActive(false);
        gameover.SetActive(false);
    }

    public void GetEndingTexts(string lang)
    {
        string filename = "Text/" + lang + "/endings";
        TextAsset asset = (TextAsset)Resources.Load(filename);
        string data = asset.text;

        // Each line has the form KEY;text. The key is trimmed, and the text is trimmed and
        // upper-cased.
        string[] lines = data.Split('\n');
        foreach (var item in lines)
        {
            string[] split = item.Split(';');
            endingtexts[split[0].Trim()] = split[1].Trim().ToUpper();
        }
    }
    /// <summary>
    /// Fades an image in, or fades a text in
    /// </summary>
    public IEnumerator FadeIn(float speed, Image image = null, Text text = null)
    {

        if (image != null)
        {
            float r = image.color.r;
            float g = image.color.g;
            float b = image.color.b;
            float a = 0f;

            // With speed 0.03, alpha takes the values 0, 0.03, 0.06 and so on until a value of at
            // least 1 is written, which is about 35 steps. The loop tests the colour actually
            // applied, not the counter.
            while (image.color.a < 1f)
            {
                image.color = new Color(r, g, b, a);
                a += speed;
                yield return new WaitForSeconds(0.001f);
            }
        }
        else
        {
            // If no image is passed, text is used, so each call must supply exactly one of the
            // two.
            float r = text.color.r;
            float g = text.color.g;
            float b = text.color.b;
            float a = 0f;

            while (text.color.a < 1f)
            {
                text.color = new Color(r, g, b, a);
                a += speed;
                yield return new WaitForSeconds(0.001f);
            }
        }
    }

    public IEnumerator FadeOut(float speed, Image image = null, Text text = null)
    {


        if (image != null)
        {
            float r = image.color.r;
            float g = image.color.g;
            float b = image.color.b;
            float a = 1f;

            // This mirrors FadeIn, starting at alpha 1 and stepping down until a value of 0 or
            // less is written.
            while (image.color.a > 0f)
            {
                image.color = new Color(r, g, b, a);
                a -= speed;
                yield return new WaitForSeconds(0.001f);
            }
        }
        else
        {
            float r = text.color.r;
            float g = text.color.g;
            float b = text.color.b;
            float a = 1f;

            while (text.color.a > 0f)
            {
                text.color = new Color(r, g, b, a);
                a -= speed;
                yield return new WaitForSeconds(0.001f);
            }
        }


    }


    public void SaveLocally()
    {
        BinaryFormatter bf = new BinaryFormatter();
        // FileMode.Create replaces any earlier save, so the file always holds only the latest
        // playerData.
        FileStream file = File.Open(Application.persistentDataPath + "/savegame.dat", FileMode.Create);

        bf.Serialize(file, playerData);
        file.Close();
    }

    public bool LoadGame()
    {
        if (File.Exists(Application.persistentDataPath + "/savegame.dat"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(Application.persistentDataPath + "/savegame.dat", FileMode.Open);
            PlayerData data;
            try
            {
                // The finally block closes the file on every path, including the early return
                // after a failed read.
                data = (PlayerData)bf.Deserialize(file);
            }
            // A corrupt or outdated save starts a new game
            catch (Exception)
            {
                return false;
            }
            finally
            {
                file.Close();
            }

            // A file that loads but has dataExists false is ignored, and playerData keeps its
            // current value.
            if (data.dataExists)
            {
                playerData = data;
                return true;
            }
            else return false;
        }
        return false;
    }

    public void DisplayTask(int level)
    {
        string task = menuManager.levelTasks[level - 1];
        // The first six characters of a level task are used as its title and the rest as its text;
        // for example, a 20-character task gives a 6-character title and a 14-character body.
        taskTitle.text = task.Substring(0, 6);
        taskText.text = task.Substring(6, task.Length-6);
    }
    public void ActivateMenu()
    {
        menuManager.gameObject.SetActive(true);
    }
}
