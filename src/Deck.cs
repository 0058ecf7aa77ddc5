/*
 * Parses a level's card passages from a Resources text file into Card and Choice objects, indexed
 * by title, and keeps the card that sells a balancer. The constructor reads both the level's file
 * and the balancer file through ReadCards. ModifyCurrentCard later gives the shown card another
 * passage's text and answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Deck
{
    public Dictionary<string, Card> cardDict = new Dictionary<string, Card>();
    public Card currentCard;
    public Card buyBalancer;
    public int level;

    /// <summary>
    /// Reads the passages of Resources Text/language/deckName, such as CEO0 for level 1
    /// </summary>
    public Deck(string language, string deckName)
    {
        // All digits are joined wherever they appear, so A1B2 gives 12 + 1 = 13. A name with no
        // digit makes int.Parse throw.
        level = int.Parse(new string(deckName.Where(char.IsDigit).ToArray())) + 1;
        foreach (Card card in ReadCards(language + "/" + deckName))
        {
            // A later passage with the same title replaces the earlier one.
            cardDict[card.cardTitle] = card;
        }
        // Only the first passage of the balancer file is kept.
        buyBalancer = ReadCards(language + "/balancer")[0];
    }

    /// <summary>
    /// ":: title [tags]", then the character, the text, the left and the right answer
    /// ("answer | success morale money energy | destination") and an optional "random: title title"
    /// </summary>
    static List<Card> ReadCards(string path)
    {
        List<Card> cards = new List<Card>();
        // A missing file gives null, and .text then throws.
        string data = ((TextAsset)Resources.Load("Text/" + path)).text;
        foreach (string passage in data.Split("::", StringSplitOptions.RemoveEmptyEntries))
        {
            // Trimming each line also drops the \r of Windows line ends.
            string[] lines = passage.Trim().Split('\n').Select(l => l.Trim()).ToArray();
            string[] header = lines[0].Split('[');
            Card card = new Card { cardTitle = header[0].Trim() };
            if (header.Length > 1)
            {
                card.cardTags = header[1].TrimEnd(']').Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            foreach (string tag in card.cardTags)
            {
                string[] split = tag.Split('.');
                // count.N, locked.N and disabled set fields. trigger.N.title maps title to N by
                // skipping "trigger.", N and a dot: for trigger.2.office2, Substring(1 + 9) leaves
                // office2, mapped to 2, and dots inside the title survive. Other tags stay only in
                // cardTags.
                if (split[0] == "count") card.count = int.Parse(split[1]);
                else if (split[0] == "locked") card.locked = int.Parse(split[1]);
                else if (split[0] == "disabled") card.disabled = true;
                else if (split[0] == "trigger") card.triggerDict[tag.Substring(split[1].Length + 9)] = int.Parse(split[1]);
            }
            // A header-only passage gets no character, text or choices. A passage with a body
            // needs all five lines, or the indexing throws.
            if (lines.Length > 1)
            {
                card.cardCharacter = lines[1];
                card.cardText = lines[2];
                card.cardImage = Resources.Load<Sprite>("Images/Characters/" + card.cardCharacter);
                card.cardChoices = new Choice[] { new Choice(lines[3]), new Choice(lines[4]) };
            }
            if (lines.Length > 5)
            {
                // Substring(7) skips "random:", and the titles after it are split on spaces.
                card.cardRandomLinks = lines[5].Substring(7).Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            cards.Add(card);
        }
        return cards;
    }

    /// <summary>
    /// The current card takes the text and the answers of passage title
    /// </summary>
    public void ModifyCurrentCard(string title)
    {
        // The title, character, image and tags stay. The choices array is shared with the other
        // card, not copied. An unknown title throws KeyNotFoundException.
        currentCard.cardText = cardDict[title].cardText;
        currentCard.cardChoices = cardDict[title].cardChoices;
    }
}

public class Card
{
    public string cardTitle;
    public string cardCharacter;
    public string cardText;
    public Sprite cardImage;
    public List<string> cardTags = new List<string>();
    public List<string> cardRandomLinks = new List<string>();
    public Choice[] cardChoices;
    public Dictionary<string, int> triggerDict = new Dictionary<string, int>();
    public int count = 1;
    public int locked;
    public int drawNumber;
    public bool disabled;
}

public class Choice
{
    public string choiceAnswer;
    public short[] choiceEffects;
    public string choiceDestination;

    public Choice(string line)
    {
        string[] split = line.Split('|');
        choiceAnswer = split[0].Trim();
        // For example, "Hire | 5 -3 0 0 | office" gives answer Hire, effects {5, -3, 0, 0} and
        // destination office. A line with fewer than two bars throws.
        choiceEffects = split[1].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(short.Parse).ToArray();
        choiceDestination = split[2].Trim();
    }
}
