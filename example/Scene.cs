// The engine's part: builds the scene that the Unity editor would have wired, runs frames until the game rests,
// turns typed lines into clicks and drags, and prints the screen. The tests build their scene with this code.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Holds the GameManager and the buttons that the console and the tests press. Building one
/// replaces the whole world.
/// </summary>
public class Scene
{
    public GameManager game;
    public Button[] levelButtons = new Button[2];
    public Button balancerButton, menuButton;

    /// <summary>
    /// Creates a named object under parent. An inactive one stays out of GameObject.Find and gets
    /// no Start until it is activated.
    /// </summary>
    static GameObject New(string name, Transform parent, bool active = true)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        gameObject.SetActive(active);
        return gameObject;
    }

    public Scene()
    {
        // Engine's lists are static, so without Clear a second Scene, like the one the save test
        // builds, would keep the first scene's objects and scripts.
        Engine.Clear();
        Transform canvas = new GameObject("Canvas").transform;
        game = New("GameManager", canvas).AddComponent<GameManager>();
        game.canvas = canvas;
        game.cardPanel = New("CardPanel", canvas).transform;

        // The card template gets no parent and stays outside cardPanel; Screen and Type only look
        // for a child named Card(Clone) under cardPanel.
        game.card = new GameObject("Card");
        game.card.AddComponent<CardDrag>().gameManager = game;
        New("CardImage", game.card.transform).AddComponent<Image>();
        New("CardText", game.card.transform).AddComponent<Text>();
        New("Character", game.card.transform).AddComponent<Text>();
        // CardAnswer starts hidden, and Screen prints it only while it is active.
        New("CardAnswer", game.card.transform, false).AddComponent<Text>();

        game.menuManager = New("LevelMenu", canvas).AddComponent<MenuManager>();
        game.menuManager.gameManager = game;
        game.menuManager.warningSign = New("WarningSign", canvas);
        game.menuManager.levelButtons = levelButtons;
        game.menuPanel = game.menuManager.gameObject;
        for (int i = 0; i < levelButtons.Length; i++)
        {
            // Each pass gets its own copy; if the lambda captured the loop's single i, which ends
            // at 2, every button would call ChooseLevel(3).
            int level = i + 1;
            levelButtons[i] = New("Level" + level, game.menuPanel.transform).AddComponent<Button>();
            levelButtons[i].onClick.AddListener(() => game.menuManager.ChooseLevel(level));
        }

        game.gameover = New("GameOver", canvas, false);
        game.gameover.AddComponent<Image>();
        game.gameoverImage = New("GameOverImage", game.gameover.transform, false).AddComponent<Image>();
        game.gameoverText = New("GameOverText", game.gameover.transform).AddComponent<Text>();
        game.taskTitle = New("TaskTitle", canvas).AddComponent<Text>();
        game.taskText = New("TaskText", canvas).AddComponent<Text>();
        game.balancerCount = New("BalancerCount", canvas).AddComponent<Text>();
        game.success = New("Success", canvas).AddComponent<Image>();
        game.morale = New("Morale", canvas).AddComponent<Image>();
        game.money = New("Money", canvas).AddComponent<Image>();
        game.energy = New("Energy", canvas).AddComponent<Image>();
        // Four slots, one per stat, in the order success, morale, money, energy that Screen uses
        // to label them.
        for (int i = 0; i < 4; i++)
        {
            game.changeAnims[i] = New("Change" + i, canvas).AddComponent<Animator>();
            game.indicators[i] = New("Indicator" + i, canvas, false);
            game.warnings[i] = New("Warning" + i, canvas, false);
        }

        game.store = New("Store", canvas).AddComponent<Purchaser>();
        game.store.gameManager = game;
        game.server = New("Server", canvas).AddComponent<ServerHandler>();
        game.buttonPanel = New("ButtonPanel", canvas);
        game.balancer = New("Balancer", game.buttonPanel.transform);
        balancerButton = game.balancer.AddComponent<Button>();
        balancerButton.onClick.AddListener(game.store.OpenBalancer);
        menuButton = New("MenuButton", game.buttonPanel.transform).AddComponent<Button>();
        menuButton.onClick.AddListener(game.ActivateMenu);
        // Runs the first frames, so MenuManager.Start has loaded the save and locked the level
        // buttons before the first Screen.
        Rest();
    }

    /// <summary>
    /// Runs frames until Engine.Frame reports nothing left: every coroutine has ended or waits on
    /// an unmet WaitUntil, and every active script has had Start. A coroutine that keeps yielding
    /// anything else keeps this loop going.
    /// </summary>
    public void Rest()
    {
        while (Engine.Frame()) { }
    }

    // A level number, left, right, drag N (sideways, held), drop, click, balancer or menu
    public void Type(string line)
    {
        // Splits on single spaces, so "drag -100" gives drag and -100; an empty line gives one
        // empty word, matches no command, and only rests.
        string[] words = line.Trim().Split(' ');
        // Clears the last line's triggers so Screen shows only the stat changes this line caused.
        foreach (Animator animator in game.changeAnims) animator.trigger = null;
        // Looked up before acting, so the line works on the card that was shown before it.
        Transform card = game.cardPanel.Find("Card(Clone)");
        if (int.TryParse(words[0], out int level) && level >= 1 && level <= levelButtons.Length)
        {
            // Like a real press, a level is chosen only while the menu is shown and its button is
            // unlocked; otherwise the line just rests.
            if (game.menuPanel.activeSelf && levelButtons[level - 1].interactable) levelButtons[level - 1].onClick.Invoke();
        }
        else if (words[0] == "click") Engine.Click();
        else if (words[0] == "balancer") balancerButton.onClick.Invoke();
        else if (words[0] == "menu") menuButton.onClick.Invoke();
        else if (card != null && (words[0] == "drag" || words[0] == "left" || words[0] == "right"))
        {
            // left and right move 300 either way, past CardDrag's 200 swipe distance; drag N moves
            // N, negative for left.
            float distance = words[0] == "drag" ? float.Parse(words[1]) : words[0] == "left" ? -300f : 300f;
            // Ten steps of distance/10, so CardDrag updates the preview at each step: drag -100
            // passes -10, -20 … -100.
            for (int i = 0; i < 10; i++)
            {
                card.GetComponent<IDragHandler>().OnDrag(new PointerEventData { delta = new Vector2(distance / 10, 0f) });
            }
            // left and right also let go and swipe the card; drag keeps it held until drop.
            if (words[0] != "drag") card.GetComponent<IEndDragHandler>().OnEndDrag(new PointerEventData());
        }
        else if (card != null && words[0] == "drop") card.GetComponent<IEndDragHandler>().OnEndDrag(new PointerEventData());
        // Lets the swipe coroutine and any pending Destroy finish before Screen is read.
        Rest();
    }

    public string Screen()
    {
        // The menu and the game-over panel each replace everything else on the screen.
        if (game.menuPanel.activeSelf)
        {
            return "Level menu: " + string.Join("  ", levelButtons.Select((b, i) => "level " + (i + 1) + (b.interactable ? "" : " (locked)")));
        }
        if (game.gameover.activeSelf) return "*** " + game.gameoverText.text + " *** (click)";

        string[] names = { "success", "morale", "money", "energy" };
        // Each stat prints as, for example, "money 40 (moves) (statDecrease)": the value, then
        // marks for an active indicator, a warning and this line's trigger.
        string screen = game.taskTitle.text + ":" + game.taskText.text + "\n" + string.Join("  ", names.Select((name, i) => name + " " + game.stats[name]
            + (game.indicators[i].activeSelf ? " (moves)" : "") + (game.warnings[i].activeSelf ? " (warning)" : "")
            + (game.changeAnims[i].trigger != null ? " (" + game.changeAnims[i].trigger + ")" : ""))) + "  balancers " + game.balancerCount.text;

        Transform card = game.cardPanel.Find("Card(Clone)");
        if (card == null) return screen;
        screen += "\n[" + card.Find("Character").GetComponent<Text>().text + "] " + card.Find("CardText").GetComponent<Text>().text;
        Transform answer = card.Find("CardAnswer");
        // CardAnswer's x gives the side: a negative x prints left, any other value prints right.
        if (answer.gameObject.activeSelf) screen += "\n  " + (answer.localPosition.x < 0 ? "left: " : "right: ") + answer.GetComponent<Text>().text;
        return screen;
    }
}
