using UnityEngine;

public class Tutorial : MonoBehaviour
{
    // Shows the player what an answer does: the right-hand answer and the stats it moves
    void Start()
    {
        GetComponent<CardDrag>().gameManager.DisplayAnswer(1);
    }
}
