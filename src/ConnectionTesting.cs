/*
 * Performance test scene for loading images. Update moves FPS_Testing back and forth and shows a
 * smoothed frame time and rate plus the lowest rate seen. The picture at PictureURL can be fetched
 * with UnityWebRequest or WWW and shown on Cover, where level adds work: above 0 rescale to
 * 256×256, above 1 compress, above 2 unload unused assets. The byte-only downloads only fill
 * bytesOfPic, so BytesToPic has something to decode only after one of them has finished.
 */
using UnityEngine;
using System.Collections;
using System.Net;
using LitJson;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.UI;
using UnityEngine.Networking;

public class ConnectionTesting : MonoBehaviour {

    public Image Cover;
    public Texture2D T;
    public string PictureURL = "http://wallpapers.example/static/images/Baltic_Sea_Wallpaper_2560X1600.jpg";

    public GameObject FPS_Testing;
    public Text FPS_Display;
    public Text FPS_Lowest_Display;
    float deltaTime = 0.0f;
    float speed = 0.2f;

    float lowest_fps = 200f;

    byte[] bytesOfPic = new byte[0];

    // Use this for initialization
    void Start () {

    }

    // Update is called once per frame
    void Update()
    {
        // move
        if (FPS_Testing.transform.position.x > 5)
        {
            // Reverses direction past ±5 on x; the step is per frame and not scaled by time.
            speed = -0.2f;
        } else if (FPS_Testing.transform.position.x < -5)
        {
            speed = 0.2f;
        }
        FPS_Testing.transform.position += speed * Vector3.right;

        // Exponential moving average with weight 0.1: an average of 0.016 s and a 0.026 s frame
        // give 0.017 s.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        FPS_Display.text = text;
        // Frames from the first five seconds after level load do not count toward the lowest rate.
        if(Time.timeSinceLevelLoad > 5f && fps < lowest_fps)
        {
            FPS_Lowest_Display.text = text;
            lowest_fps = fps;
        }
    }

    public void WebRequest(int level)
    {
        StartCoroutine(UseWebRequest_Picture(level));
    }

    public void WebRequest()
    {
        StartCoroutine(UseWebRequest_Bytes());
    }

    public void WebRequestTexture()
    {
        StartCoroutine(UseWebRequest_Texture_Bytes());
    }

    public void ClearPicture()
    {
        // A blank 2×2 texture replaces the picture, and the lowest rate is reset for a new run.
        T = new Texture2D(2, 2, TextureFormat.RGB24, false);
        Cover.sprite = Sprite.Create(T, new Rect(0f, 0f, T.width, T.height), Vector2.one * 0.5f);

        lowest_fps = 200f;
        // Frees assets that nothing references any more, such as the replaced texture.
        Resources.UnloadUnusedAssets();
    }

    IEnumerator UseWebRequest_Bytes() {
        // Cleared first so that a failed download leaves an empty array rather than the previous
        // picture.
        bytesOfPic = new byte[0];

        UnityWebRequest request = UnityWebRequest.Get(PictureURL);

        yield return request.Send();
        if (!request.isError)
        {
            Debug.Log("Load bytes:" + request.downloadedBytes);
            bytesOfPic = request.downloadHandler.data;
        }
        else
        {
            Debug.Log("Load jpg:" + request.error);
        }
        // Dispose releases the request's native resources.
        request.Dispose();
    }

    IEnumerator UseWebRequest_Texture_Bytes()
    {
        bytesOfPic = new byte[0];

        UnityWebRequest textureRequest = UnityWebRequest.GetTexture(PictureURL);

        yield return textureRequest.Send();
        if (textureRequest.isError)
        {
            Debug.Log("Load jpg:" + textureRequest.error);
        }
        else
        {
            Debug.Log("Load bytes:" + textureRequest.downloadedBytes);
            // Only the raw downloaded bytes are kept; no texture is built here.
            bytesOfPic = textureRequest.downloadHandler.data;
        }
        textureRequest.Dispose();
    }

    public void BytesToPic()
    {
        T = new Texture2D(2, 2, TextureFormat.RGB24, false);
        // LoadImage resizes the 2×2 placeholder to the image's own dimensions; bytesOfPic stays
        // empty until a byte download succeeds.
        T.LoadImage(bytesOfPic, false);
        // Scaled to 256×256 with bilinear filtering.
        TextureScaler.scale(T, 256, 256, FilterMode.Bilinear);
        // Compress(true) uses high-quality compression.
        T.Compress(true);
        Cover.sprite = Sprite.Create(T, new Rect(0f, 0f, T.width, T.height), Vector2.one * 0.5f);
    }

    IEnumerator UseWebRequest_Picture(int level)
    {
        UnityWebRequest pictureRequest = UnityWebRequest.GetTexture(PictureURL);

        yield return pictureRequest.Send();
        if (pictureRequest.isError)
        {
            Debug.Log("Load jpg:" + pictureRequest.error);
            // A failed load leaves Cover without a sprite.
            Cover.sprite = null;
        }
        else
        {
            // Decodes the handler's raw bytes into a new texture instead of using the handler's
            // own texture.
            T = new Texture2D(2, 2, TextureFormat.RGB24, false);
            T.LoadImage(pictureRequest.downloadHandler.data, false);
            if (level > 0)
            {
                TextureScaler.scale(T, 256, 256, FilterMode.Bilinear);
            }
            if (level > 1)
            {
                T.Compress(true);
            }
            Cover.sprite = Sprite.Create(T, new Rect(0f, 0f, T.width, T.height), Vector2.one * 0.5f);
        }
        pictureRequest.Dispose();

        // The unload runs after Dispose, whether or not the load succeeded.
        if (level > 2)
        {
            Resources.UnloadUnusedAssets();
        }
    }

    public void WWW(int level)
    {
        StartCoroutine(UseWWW(level));
    }

    IEnumerator UseWWW(int level)
    {
        WWW www = new WWW(PictureURL);
        yield return www;

        if(string.IsNullOrEmpty(www.error))
        {
            T = new Texture2D(2, 2, TextureFormat.RGB24, false);
            // LoadImageIntoTexture replaces the placeholder's size with the image's.
            www.LoadImageIntoTexture(T);
            if(level > 0)
            {
                TextureScaler.scale(T, 256, 256, FilterMode.Bilinear);
            }
            if(level > 1)
            {
                T.Compress(true);
            }

            Cover.sprite = Sprite.Create(T, new Rect(0f, 0f, T.width, T.height), Vector2.one * 0.5f);
        } else {
            Debug.Log("Load jpg:" + www.error);
            Cover.sprite = null;
        }

        if (level > 2) {
            Resources.UnloadUnusedAssets();
        }
    }
}
