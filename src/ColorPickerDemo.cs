/*
 * Opens the picker when the user clicks while it is hidden. It seeds the picker with the clicked
 * object's material colour, or with the camera background if nothing with a renderer was hit. On
 * OK it applies the chosen colour to that same target.
 */
using UnityEngine;

public class ColorPickerDemo : MonoBehaviour {

    public ColorPicker picker;
    public GameObject[] shapes;

    private GameObject hitObject;

    // Use this for initialization
    void Start () {
        // Seeds the picker before any click.
        picker.setup (Color.blue);
    }
	
	// Update is called once per frame
	void Update () {

        //Click
		if (Input.GetButtonDown("Fire1") && !picker.gameObject.activeSelf) {
            Ray raycast = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit raycastHit = new RaycastHit();
            // Cleared on each click so that a miss targets the background instead of the previous
            // object.
            hitObject = null;
            if (Physics.Raycast(raycast, out raycastHit)) {
                hitObject = raycastHit.collider.gameObject;
            }

            picker.gameObject.SetActive(true);
            if (hitObject != null && hitObject.GetComponent<Renderer>()) {
                picker.setup(hitObject.GetComponent<Renderer>().material.color);
            }
            else {
                picker.setup(Camera.main.backgroundColor);
            }
            
            // The delegates read hitObject when they run; it cannot change in the meantime because
            // clicks are ignored while the picker is active.
            picker.callbackOK = delegate (Color32 color) {
                if (hitObject != null && hitObject.GetComponent<Renderer>()) {
                    hitObject.GetComponent<Renderer>().material.color = color;
                } else {
                    Camera.main.backgroundColor = color;
                }
                picker.gameObject.SetActive(false);
            };
            picker.callbackCancel = delegate {
                picker.gameObject.SetActive(false);
            };
        }
    }
}
