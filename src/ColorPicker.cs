/*
 * Drives an RGB colour picker panel where clicks on a colour pad image, the red, green, blue and
 * brightness sliders, and a row of stored swatch boxes all end up in selectedColor, a packed
 * 0xFFRRGGBB integer. A picked colour is first normalized to a full-saturation hue held in R, G
 * and B. The brightness slider then scales that hue toward black or white to produce the RGB
 * slider values. updateGUI redraws the swatch, the labels and a 256-pixel brightness gradient from
 * that hue, and setupGraphics must run first so the gradient texture exists. OK and Cancel pass
 * the result to callbacks set by the caller, and swatch colours are kept through PrefData.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Globalization;

public class ColorPicker : MonoBehaviour {
    public Slider redSlider;
    public Slider greenSlider;
    public Slider blueSlider;
    public Slider bwSlider;
    public Text hexText;
    public Image swatch;
    public Image bwgradient;
    public Image colorpad;
    public Text redText;
    public Text greenText;
    public Text blueText;

    Graphics graphics;
    Texture2D texture;
    /// <summary>
    /// Packed colour with alpha in the top byte (always 0xFF), then red, green and blue; as an int
    /// it is negative, e.g. red 255, green 128, blue 0 gives 0xFFFF8000.
    /// </summary>
    public int selectedColor;
    Canvas canvas;
    /// <summary>
    /// Slider readings from the end of the previous sliderUp, compared there to tell which slider
    /// the user moved.
    /// </summary>
    int lastBrightness;
    int lastRed;
    int lastGreen;
    int lastBlue;

    /// <summary>
    /// Current hue after normalize, each channel in 0–255; the gradient and applyBrightness both
    /// start from it.
    /// </summary>
    int R = 0;
	int G = 0;
	int B = 0;

    public delegate void Del1(Color32 color);
    public delegate void Del2();
    /// <summary>
    /// Assigned by the owner; while a callback is null its button does nothing.
    /// </summary>
    public Del1 callbackOK;
    public Del2 callbackCancel;

    void Start () {
        setupGraphics();
        // The canvas is needed by padDown to decide whether pointer conversion uses a camera.
        getCanvas(this.gameObject);
    }

    /// <summary>
    /// Walks up the parent chain to the nearest Canvas; canvas stays null when no ancestor has one.
    /// </summary>
    void getCanvas(GameObject g) {
        if (g.GetComponent<Canvas>() != null) {
            canvas = g.GetComponent<Canvas>();
        }
        else {
            if (g.transform.parent != null) {
                getCanvas(g.transform.parent.gameObject);
            }
        }
    }

    void setupGraphics(){
        // setup calls this on every colour change, so this check makes sure the texture and sprite
        // are built only once.
        if(texture != null) {
            return;
        }
        // A 256×1 strip, one pixel per gradient step; point filtering keeps neighbouring steps
        // from blending.
        texture = new Texture2D(256,1,TextureFormat.ARGB32,false);
        texture.filterMode = FilterMode.Point;

        bwgradient.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero);

        InitColors();
    }


    public void InitColors() {
        List<string> TempColorList = new List<string>();
        // Saved colours are strings in the format SaveColors writes, and string i colours box i in
        // child order.
        TempColorList = PrefData.GetStringArray(SaveStringArrayOptions.Editor_ColorPickerColors, TempColorList);

        List<Image> cb = GetColorBoxes();
        for(int i = 0; i < TempColorList.Count; i++) {
            cb[i].color = String2Color(TempColorList[i]);
        }
    }

    public Color String2Color(string colorString) {
        Debug.Log(colorString);

        // Input is Color.ToString output such as "RGBA(1.000, 0.000, 0.000, 1.000)"; stripping the
        // wrapper leaves comma-separated components, and float.Parse accepts their leading spaces.
        colorString = colorString.Replace("RGBA(", string.Empty);
        colorString = colorString.Replace(")", string.Empty);

        string[] colors = colorString.Split(',');
        Color c = new Color();
        // In both branches only the first three components are read and alpha is set to 1, so
        // saved transparency is not restored.
        if(colors.Length == 4) {
            c = new Color(float.Parse(colors[0], CultureInfo.InvariantCulture), float.Parse(colors[1], CultureInfo.InvariantCulture), float.Parse(colors[2], CultureInfo.InvariantCulture), 1.0f);
        }
        else {
            c = new Color(float.Parse(colors[0], CultureInfo.InvariantCulture), float.Parse(colors[1], CultureInfo.InvariantCulture), float.Parse(colors[2], CultureInfo.InvariantCulture), 1.0f);
        }
        
        
        return c;
    }
    public List<Image> GetColorBoxes() {
        Transform ColorBox = null;
        // Searches the children of the first child for one named "ColorBox"; if several match, the
        // last one wins.
        for(int i = 0; i < transform.GetChild(0).childCount; i++) {
            if(transform.GetChild(0).GetChild(i).name == "ColorBox") {
                ColorBox = transform.GetChild(0).GetChild(i);
            }
        }

        List<Image> ColorBoxes = new List<Image>();
        // Without a ColorBox the list stays empty, so loading and saving colours do nothing.
        if(ColorBox != null) {
            for (int i = 0; i < ColorBox.childCount; i++) {
                ColorBoxes.Add(ColorBox.GetChild(i).GetComponent<Image>());
            }
        }
        
            

        Debug.Log(ColorBoxes.Count);
        return ColorBoxes;
    }

    public void SaveColors() {
        List<string> TempColorList = new List<string>();
        List<Image> cb = GetColorBoxes();
        for (int i = 0; i < cb.Count; i++) {
            Debug.Log(cb[i].color.ToString());
            // Stored with Color.ToString, the format String2Color parses back.
            TempColorList.Add(cb[i].color.ToString());
        }
        PrefData.SetStringArray(SaveStringArrayOptions.Editor_ColorPickerColors, TempColorList);
    }
    public void padDown () {
        Texture2D t = colorpad.sprite.texture;
        Rect r = colorpad.rectTransform.rect;
        Vector2 pos;
        Camera c = Camera.main;

        // A screen-space overlay canvas converts screen points without a camera, so null is
        // passed; other render modes use the main camera.
        if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay) {
            c = null;
        }

		RectTransformUtility.ScreenPointToLocalPointInRectangle(colorpad.rectTransform, Input.mousePosition, c, out pos);
		// Maps the local point to a pixel, with r.x the rect's left edge: pos.x 0 in a 200-wide
		// rect centred on its pivot (r.x −100) over a 256-wide texture gives 100·256/200 = 128.
		// Clamping keeps clicks on the edge in range.
		int x = Mathf.Clamp((int)((pos.x - r.x) * t.width / r.width), 0, t.width - 1);
		int y = Mathf.Clamp((int)((pos.y - r.y) * t.height / r.height), 0, t.height - 1);
		Color32 color = t.GetPixel(x, y);
        R = color.r;
        G = color.g;
        B = color.b;

		// The pad pixel becomes the hue, then the current brightness slider is reapplied so the
		// pick keeps the chosen brightness.
		normalize ();
		applyBrightness ();
        // Built from the slider values applyBrightness has just written.
        selectedColor = (int)(0xFF000000 + lastRed * 0x10000 + lastGreen * 0x100 + lastBlue);
        updateGUI();
    }

    public void padDown_ColorBox(Image img) {
        // Holding Alt stores the current swatch colour into this box and saves the row; a plain
        // click loads the box's colour into the picker.
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.LeftAlt)) {
            img.color = swatch.color;
            SaveColors();
        }
        else {
            setup(img.color);
        }
    }

    public void setup (Color32 color) {
        // The colour given is shown on the sliders as it is, while normalize turns R, G, B into
        // its full-saturation hue; neither the brightness slider nor the GUI is refreshed here.
        selectedColor = (int)(0xFF000000 + color.r * 0x10000 + color.g * 0x100 + color.b);
        setupGraphics ();
        redSlider.value = R = color.r;
        greenSlider.value = G= color.g;
        blueSlider.value = B = color.b;

        normalize ();
	}

    public void OKButtonPressed() {
        if (callbackOK != null) {
            // Unpacks selectedColor into a Color32 with full alpha.
            callbackOK(getColor32(selectedColor));
        }
    }
    public void CancelButtonPressed() {
        if (callbackCancel != null) {
            callbackCancel();
        }
    }

    /// <summary>
    /// Rescales R, G, B so that lightness, (max+min)/2, becomes 127.5 while the hue is kept, and
    /// pure grays become 127. Lightness 0 or 255 only occurs when all channels are equal, so the
    /// divisions below never divide by zero.
    /// </summary>
    void normalize () {
		float max = Mathf.Max (R, G, B);
		float min = Mathf.Min (R, G, B);
		float lightness = (max + min) / 2;
		if (R == G && G == B) {
			// gray
			R = G = B = 127;
		} else {
			// set saturation to 100%
			if (lightness < 127.5) {
				// Dark colours are scaled up: (100,50,0) has lightness 50 and scale 2.55, giving
				// (255,127,0).
				float scale = 127.5f / (float)lightness;
                R = (int)((float)R * scale);
                G = (int)((float)G * scale);
                B = (int)((float)B * scale);
			} else {
				// Light colours are stretched away from white: (255,200,200) has lightness 227.5,
				// scale about 4.64 and offset about −927, giving roughly (255,0,0).
				float scale = 127.5f / (255 - (float)lightness);
                float off = 255 * (1 - scale);
                R = (int)((float)R * scale + off);
                G = (int)((float)G * scale + off);
                B = (int)((float)B * scale + off);
			}
		}
	}

	/// <summary>
	/// Maps bwSlider onto the hue. At 127.5 the hue is left as is, lower values scale it toward
	/// black (0 gives black), and higher values blend it toward white (255 gives white). Results go
	/// to the RGB sliders and the last* fields.
	/// </summary>
	void applyBrightness () {
        float r = 0;
        float g = 0;
        float b = 0;
        float max = Mathf.Max (R, G, B);
        float min = Mathf.Min (R, G, B);
        if (max - min != 0) {
            // color image
            if (bwSlider.value <= 127.5) {
                float scale = bwSlider.value * 2 / 255;
                r = R * scale;
                g = G * scale;
                b = B * scale;
            } else {
                float scale = (bwSlider.value * 2 - 255) / 255;
                r = R * (1 - scale) + scale * 255;
                g = G * (1 - scale) + scale * 255;
                b = B * (1 - scale) + scale * 255;
            }
        } else {
            // grayscale
            float scale = bwSlider.value;
            b = g = r = scale;
        }
        r = Mathf.Clamp(r, 0, 255);
        g = Mathf.Clamp(g, 0, 255);
        b = Mathf.Clamp(b, 0, 255);
        redSlider.value = lastRed = (int)r;
        greenSlider.value = lastGreen = (int)g;
        blueSlider.value = lastBlue = (int)b;
    }

    /// <summary>
    /// Reverses the packing: the local named B holds bits 16–23 (red) and R holds bits 0–7 (blue).
    /// They are passed in red, green, blue order, so 0xFFFF8000 yields (255,128,0,255).
    /// </summary>
    Color32 getColor32(int C) {
		uint t = (uint)C;
        int B = (int)((t / 0x10000) % 0x100);
		int G = (int)((t / 0x100) % 0x100);
		int R = (int)(t % 0x100);
		Color32 color = new Color32 ((byte)B, (byte)G, (byte)R, 0xFF);
        return color;
	}

    public void sliderUp () {
		// These locals shadow the R, G, B fields, which are reached below as this.R, this.G and
		// this.B.
		int R = (int)redSlider.value;
		int G = (int)greenSlider.value;
		int B = (int)blueSlider.value;

        // Composed from the sliders as they stand before any brightness adjustment below.
        selectedColor = (int)(0xFF000000 + R * 0x10000 + G * 0x100 + B);
        swatch.color = new Color32 ((byte)R, (byte)G, (byte)B, 0xFF);
        // ToString("X") of the negative packed value prints all eight digits with alpha, e.g.
        // "FFFF8000", so the padding never applies.
        hexText.text = "Hex: #" + selectedColor.ToString("X").PadLeft(6, '0');

        // A moved brightness slider re-derives the RGB sliders from the stored hue; otherwise a
        // moved RGB slider becomes the new hue and the brightness slider is set to its lightness.
        if ((int)bwSlider.value != (int)lastBrightness) {
            lastBrightness = (int)bwSlider.value;
            applyBrightness ();
        } else if ((int)redSlider.value != lastRed || (int)greenSlider.value != lastGreen || (int)blueSlider.value != lastBlue) {
            this.R = lastRed = (int)redSlider.value;
            this.G = lastGreen = (int)greenSlider.value;
            this.B = lastBlue = (int)blueSlider.value;

            normalize ();
            // Uses the local slider values, not the normalized fields, so sliders at (200,100,0)
            // give lightness 100.
            int light = (Mathf.Max (R, G, B) + Mathf.Min (R, G, B)) / 2;
            light = Mathf.Clamp(light, 0, 255);

            bwSlider.value = lastBrightness = light;
        }
        // Resynced from the sliders, because applyBrightness or the branch above may have moved
        // them.
        lastBrightness = (int)bwSlider.value;
        lastRed = (int)redSlider.value;
        lastGreen = (int)greenSlider.value;
        lastBlue = (int)blueSlider.value;

        updateGUI();
	}


    void updateGUI() {
		// GUI
		uint t = (uint)selectedColor;
		// Same unpacking as getColor32, so the red label below shows the local B, which holds the
		// red byte.
		int B = (int)((t / 0x10000) % 0x100);
		int G = (int)((t / 0x100) % 0x100);
		int R = (int)(t % 0x100);
		swatch.color = new Color32 ((byte)B, (byte)G, (byte)R, 0xFF);
        hexText.text = "Hex: #" + selectedColor.ToString("X").PadLeft(6, '0');
        redText.text = "R: " + B;
        greenText.text = "G: " + G;
        blueText.text = "B: " + R;

        // 256 pixels × 4 bytes in ARGB32 order (alpha, red, green, blue), the exact size
        // LoadRawTextureData expects for this texture.
        byte[] bytes = new byte[1024];
        // Left half ramps from black to the hue, so pixel 64 holds half of each hue channel.
        for (int i = 0; i < 128; i++) {
            bytes[i*4]     =  255;
            bytes[i*4+1]   =  (byte)(this.R * i / 128);
            bytes[i*4+2]   =  (byte)(this.G * i / 128);
            bytes[i*4+3]   =  (byte)(this.B * i / 128);
        }
        for (int i = 128; i < 256; i++) {
            // Right half ramps from the hue to white: pixel 192 (light 64) is midway between each
            // hue channel and 255.
            int light = i - 128;
            bytes[i*4]     =  255;
            bytes[i*4+1]   =  (byte)((this.R * (128 - light) + 255 * light) / 128);
            bytes[i*4+2]   =  (byte)((this.G * (128 - light) + 255 * light) / 128);
            bytes[i*4+3]   =  (byte)((this.B * (128 - light) + 255 * light) / 128);
        }
        texture.LoadRawTextureData(bytes);
        // Apply uploads the new pixels so the gradient sprite shows them.
        texture.Apply();
	}
}
