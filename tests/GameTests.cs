/*
 * xUnit tests that drive the game the way the console does, through Scene.Type lines, and check
 * the screen objects, the deck, the stats and the saved data. Each test builds its own scene
 * through Start, which also points Application.persistentDataPath at a new temporary folder.
 * Engine's world and GameServer.users are static and shared; xUnit runs the tests of one class one
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    // A fresh scene and save folder, then the typed line (a level by default)
    static Scene Start(string line = "1")
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        Scene s = new Scene();
        // An empty line matches no command, so Start("") only rests and leaves the menu up.
        s.Type(line);
        return s;
    }

    /// <summary>
    /// Throws when no card is on the panel.
    /// </summary>
    static string Card(Scene s, string child) => s.game.cardPanel.Find("Card(Clone)").Find(child).GetComponent<Text>().text;

    static void Draw(Scene s, string title)
    {
        // Calls DrawCard directly, then Rest, so frames settle before the test asserts.
        s.game.DrawCard(title);
        s.Rest();
    }

    [Fact]
    public void StartShowsLevelMenuAndLevelsPastTheFreeOnesStayLocked()
    {
        Scene s = Start("");
        Assert.True(s.game.menuPanel.activeSelf);
        Assert.True(s.levelButtons[0].interactable);
        Assert.False(s.levelButtons[1].interactable);

        // With one free level, finishing level 1 is expected to return to the menu with level 2
        // still locked.
        s.game.levelsAvailableFree = 1;
        s.Type("1");
        Draw(s, "deal");
        s.Type("right");
        s.Type("click");
        Assert.True(s.game.menuPanel.activeSelf);
        Assert.False(s.levelButtons[1].interactable);
    }

    [Fact]
    public void ChoosingLevelShowsTaskStatsAndFirstCard()
    {
        Scene s = Start();
        Assert.False(s.game.menuPanel.activeSelf);
        Assert.Equal("Task 1", s.game.taskTitle.text);
        Assert.Equal("0", s.game.balancerCount.text);
        Assert.Equal("Assistant", Card(s, "Character"));
        Assert.StartsWith("Welcome", Card(s, "CardText"));
    }

    [Fact]
    public void DragPreviewsAnswerAndMiddleOrShortDropHidesIt()
    {
        Scene s = Start();
        // Trace: -100 passes the 50 preview distance and shows the left answer. +60 brings x to
        // -40 and hides it. Another -100 makes -140, short of the 200 swipe distance, so drop
        // snaps the card back and card 1 stays.
        s.Type("drag -100");
        Assert.Equal("Show me around", Card(s, "CardAnswer"));
        Assert.True(s.game.indicators[3].activeSelf);
        s.Type("drag 60");
        Assert.False(s.game.indicators[3].activeSelf);
        s.Type("drag -100");
        s.Type("drop");
        Assert.False(s.game.cardPanel.Find("Card(Clone)").Find("CardAnswer").gameObject.activeSelf);
        Assert.Equal("1", s.game.deck.currentCard.cardTitle);
    }

    [Fact]
    public void SwipeMovesStatsWarnsAndDrawsTheDestination()
    {
        Scene s = Start();
        // From energy 22, a left swipe is expected to leave 17, a decrease and a warning on energy
        // (slot 3), and tutorial1 drawn.
        s.game.stats["energy"] = 22f;
        s.Type("left");
        Assert.Equal(17f, s.game.stats["energy"]);
        Assert.Equal("statDecrease", s.game.changeAnims[3].trigger);
        Assert.True(s.game.warnings[3].activeSelf);
        Assert.Equal("tutorial1", s.game.deck.currentCard.cardTitle);
    }

    [Fact]
    public void RandomPickSkipsDisabledUsedUpLockedMissingAndSameCard()
    {
        Scene s = Start();
        Deck deck = s.game.deck;
        Card office = deck.cardDict["office"];
        office.cardRandomLinks = new List<string> { "office", "hire", "board", "party", "deal", "nosuchcard", "tutorial1" };
        deck.cardDict["hire"].disabled = true;
        deck.cardDict["board"].count = 0;
        // Twenty runs keep a random pick from passing by luck. currentCard is reset each time
        // because the pick replaces it.
        for (int i = 0; i < 20; i++)
        {
            deck.currentCard = office;
            s.game.CardRandomPick(office, "$room");
            Assert.Equal("tutorial1", deck.currentCard.cardTitle);
        }
    }

    [Fact]
    public void TagsBanEnableCountUnlockAndTriggerModify()
    {
        Scene s = Start();
        Dictionary<string, Card> cards = s.game.deck.cardDict;
        // "+" joins titles in one ban; enable then lifts the ban on office only.
        s.game.ApplyCardTags(cards["1"], "ban.hire+office");
        s.game.ApplyCardTags(cards["1"], "enable.office");
        Assert.True(cards["hire"].disabled);
        Assert.False(cards["office"].disabled);
        s.game.ApplyCardTags(cards["board"], "count");
        Assert.Equal(1, cards["board"].count);
        s.game.ApplyCardTags(cards["1"], "unlock.deal");
        // Unlocking twice is expected to leave locked at 0.
        s.game.ApplyCardTags(cards["1"], "unlock.deal");
        Assert.Equal(0, cards["deal"].locked);

        // Only the second draw of office is expected to show office2's text.
        Draw(s, "office");
        Assert.NotEqual(cards["office2"].cardText, Card(s, "CardText"));
        Draw(s, "office");
        Assert.Equal(cards["office2"].cardText, Card(s, "CardText"));
    }

    [Fact]
    public void AnswerTagAppliesOnlyOnItsSide()
    {
        Scene s = Start();
        Dictionary<string, Card> cards = s.game.deck.cardDict;
        Draw(s, "hire");
        // The tag on hire's left answer is expected to disable party; the right answer leaves
        // party enabled.
        s.Type("left");
        Assert.True(cards["party"].disabled);
        Draw(s, "hire");
        s.Type("right");
        Assert.False(cards["party"].disabled);
    }

    [Fact]
    public void FaultyTagIsLoggedAndPlayGoesOn()
    {
        Scene s = Start();
        StringWriter log = new StringWriter();
        // Debug.Log writes to the console, so capturing Console output catches the logged message.
        Console.SetOut(log);
        s.game.deck.cardDict["1"].cardTags.Add("answer2.ban.nosuchcard");
        s.Type("right");
        Assert.Contains("Faulty tag ban.nosuchcard detected on card 1", log.ToString());
        Assert.NotEqual("1", s.game.deck.currentCard.cardTitle);
    }

    [Fact]
    public void GameOverShowsEndingAndClickRestartsLevel()
    {
        Scene s = Start();
        Draw(s, "board");
        // board's right answer is expected to end the game on low money; click restarts level 1
        // with money at 50.
        s.Type("right");
        Assert.Equal(s.game.endingtexts["MONEY_LOW"], s.game.gameoverText.text);
        s.Type("click");
        Assert.Equal(50f, s.game.stats["money"]);
        Assert.Equal("1", s.game.deck.currentCard.cardTitle);
    }

    [Fact]
    public void LevelEndSavesAndStartsNextLevelAndGameEndShowsMenu()
    {
        Scene s = Start();
        Draw(s, "deal");
        s.Type("right");
        Assert.Equal(s.game.endingtexts["FINISH_LEVEL"], s.game.gameoverText.text);
        Assert.Equal(1, s.game.playerData.levelsCompleted);
        // System.Text.Json keeps field names as written by default, so the plain field name
        // matches.
        Assert.Contains("\"levelsCompleted\":1", GameServer.users[s.game.server.userId]);
        s.Type("click");
        Assert.Equal("Task 2", s.game.taskTitle.text);

        // Level 2's press card is expected to end the game, and its click returns to the menu.
        Draw(s, "press");
        s.Type("right");
        Assert.Equal(s.game.endingtexts["FINISH_GAME"], s.game.gameoverText.text);
        s.Type("click");
        Assert.True(s.game.menuPanel.activeSelf);
    }

    [Fact]
    public void BalancerIsBoughtOnlyWhenTheStoreAnswersPaid()
    {
        Scene s = Start();
        s.Type("balancer");
        // The balancer card replaces Welcome, with Buy as its left answer. An unpaid store buys
        // nothing, and the welcome card comes back.
        s.Type("drag -100");
        Assert.Equal("Buy", Card(s, "CardAnswer"));
        s.Type("drop");
        s.Type("left");
        Assert.Equal("0", s.game.balancerCount.text);
        Assert.StartsWith("Welcome", Card(s, "CardText"));

        s.game.store.appStore.paid = true;
        s.Type("balancer");
        s.Type("left");
        Assert.Equal("1", s.game.balancerCount.text);
    }

    [Fact]
    public void ProgressIsSavedAndLoadedAtTheNextStart()
    {
        Scene s = Start();
        s.game.playerData.levelsCompleted = 1;
        s.Type("left");
        // The new Scene uses the same save folder, so it is expected to load what the swipe saved.
        Scene again = new Scene();
        Assert.Contains("tutorial1", again.game.playerData.cardsOpened[1]);
        Assert.True(again.levelButtons[1].interactable);
    }

    [Fact]
    public void EveryStatHasItsEndingTextAndScreen()
    {
        Scene s = Start();
        foreach (string stat in s.game.stats.Keys)
        {
            foreach (string key in new[] { stat.ToUpper() + "_TOP", stat.ToUpper() + "_LOW" })
            {
                Assert.False(string.IsNullOrEmpty(s.game.endingtexts[key]));
                // The stub's Resources.Load gives a Sprite only when the .png file exists.
                Assert.NotNull(Resources.Load<Sprite>("Images/Screens/" + key));
            }
        }
    }

    [Fact]
    public void TutorialCardShowsWhatItsAnswerDoes()
    {
        Scene s = Start();
        // tutorial1 is expected to open with its right answer previewed and the morale indicator
        // (slot 1) on.
        s.Type("left");
        Assert.Equal("Got it, thanks", Card(s, "CardAnswer"));
        Assert.True(s.game.indicators[1].activeSelf);
    }

    [Fact]
    public void ChoosingLevelFromMenuButtonLeavesOneCard()
    {
        Scene s = Start();
        s.Type("menu");
        Assert.True(s.game.menuPanel.activeSelf);
        // The old card is destroyed at the end of the frame, so after Rest one card remains.
        s.Type("1");
        Assert.Equal(1, s.game.cardPanel.childCount);
    }
}
