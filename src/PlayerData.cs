/*
 * Saved player progress: completed levels, balancers owned, opened card titles under int keys, and
 * two flags.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PlayerData
{
    public int levelsCompleted;
    public int balancersInInventory;
    public Dictionary<int, List<string>> cardsOpened = new Dictionary<int, List<string>>();
    public bool dataExists;
    public bool fullVersion;
}
