using UnityEngine;

public class Purchaser : MonoBehaviour
{
    public GameManager gameManager;
    public AppStore appStore = new AppStore();

    public void BuyBalancer()
    {
        if (appStore.Purchase("balancer"))
        {
            gameManager.playerData.balancersInInventory++;
            gameManager.balancerCount.text = gameManager.playerData.balancersInInventory.ToString();
            gameManager.SaveLocally();
        }
    }

    /// <summary>
    /// Shows the card that sells a balancer in place of the current card, until the next draw
    /// </summary>
    public void OpenBalancer()
    {
        if (gameManager.busy || gameManager.balancerOpen) return;
        gameManager.balancerOpen = true;
        Destroy(GameObject.Find("Card(Clone)"));
        gameManager.DisplayCard(gameManager.deck.buyBalancer);
    }
}
