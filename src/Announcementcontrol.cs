/*
 * Shows only the first announcement; later ones hide themselves, and each is destroyed after three
 * seconds.
 */
using UnityEngine;

public class Announcementcontrol : MonoBehaviour {

	void Start () {
        if (GameUI.UiManager.announcementCount>=1)
        {
            this.gameObject.SetActive(false);
        }
        else
        {
            this.gameObject.GetComponent<UnityEngine.UI.Image>().enabled = true;
        }
        GameUI.UiManager.announcementCount++;
        Destroy(this.gameObject, 3f);

    }
}
