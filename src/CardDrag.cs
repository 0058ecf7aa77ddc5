/*
 * Lets the player drag the card sideways and acts on where the drag ends. Each OnDrag moves the
 * card by the pointer's x delta and previews the left or right answer beyond previewDistance.
 * OnEndDrag swipes the card past swipeDistance or snaps it back. Both do nothing while
 * gameManager.busy is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CardDrag : MonoBehaviour, IDragHandler, IEndDragHandler
{
    public GameManager gameManager;
    public float previewDistance = 50f;
    public float swipeDistance = 200f;

    public void OnDrag(PointerEventData eventData)
    {
        if (gameManager.busy) return;
        transform.localPosition = new Vector2(transform.localPosition.x + eventData.delta.x, transform.localPosition.y);

        if (transform.localPosition.x < -previewDistance) gameManager.DisplayAnswer(0);
        else if (transform.localPosition.x > previewDistance) gameManager.DisplayAnswer(1);
        else gameManager.HideAnswer();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (gameManager.busy) return;
        if (transform.localPosition.x < -swipeDistance) gameManager.StartCoroutine(gameManager.SwipeLeft(transform));
        else if (transform.localPosition.x > swipeDistance) gameManager.StartCoroutine(gameManager.SwipeRight(transform));
        else
        {
            // A drop between the two distances, such as at -100, returns the card to the middle
            // and hides the preview.
            transform.localPosition = new Vector2(0f, transform.localPosition.y);
            gameManager.HideAnswer();
        }
    }
}
