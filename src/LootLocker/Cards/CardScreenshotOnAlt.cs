/*
 * Captures a canvas as a PNG when Left Alt is pressed. Update asks this object's CanvasScreenshot
 * for a capture, and the handler registered in Start writes the bytes under the persistent data
 * path in CardImages, named by the edited card's set and name.
 */
using System.Linq;
using UnityEngine;
using static CanvasScreenshot;
using static Types;

public class CardScreenshotOnAlt : MonoBehaviour
{

    public Canvas canvasToSreenShot;
    public CardCreationManager card;

    // Start is called before the first frame update
    void Start()
    {
        CanvasScreenshot.OnPictureTaken += receivePNGScreenShot;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.LeftAlt))
        {
            GetComponent<CanvasScreenshot>().takeScreenShot(
                canvasToSreenShot,
                SCREENSHOT_TYPE.IMAGE_AND_TEXT);
        }
    }

    public void OnEnable()
    {
    }

    private void receivePNGScreenShot(byte[] pngArray)
    {
        Debug.Log("Picture taken");
        Card currentCard = card.GetCurrentCard();
        // The id is taken from the first library card with the same name. First throws if no card
        // has that name.
        int idForCard = CardLibraryManager.GetAllCards().Where((c) => c.name == currentCard.name).First().id;
        currentCard.id = idForCard;
        // Slashes in the card name become "&" so the name cannot add path segments. The file name
        // becomes, for example, "SetName_A&B.png".
        string cardImageName = CardLibraryManager.GetSetForCard(card.GetCurrentCard()).name + "_" + currentCard.name.Replace("/", "&");
        string destination = Application.persistentDataPath + "/CardImages/" + cardImageName + ".png";
        // File.WriteAllBytes throws when the CardImages folder does not exist.
        System.IO.File.WriteAllBytes(destination, pngArray);
        Debug.Log(destination);
    }
}
