/*
 * Manual test panel for a portal server. The dropdown handler copies one of two preset addresses
 * into the URL field. GetAvailableLocationsFromPortalServer posts a QueryServer XML command to
 * that address, shows the reply, and fills LocationDD with the Location of every Gateway.
 * QueryLocationServer then sends the same command with the selected location added and shows the
 * raw reply or the error, so the portal has to be queried first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.UI;
using System.Xml;

public class ConnectionTestScript : MonoBehaviour {

    public InputField Input_PortalUrl;
    public Text Result;
    public static XMLParserd xmlParser;

    public Dropdown LocationDD;
    /// <summary>
    /// Preset for dropdown index 0 and shown at start; index 1 selects ParadisePortalURL.
    /// </summary>
    public string PortalURL = "http://galaxy.portal.example/SpiderWeb/index.php";
    public string ParadisePortalURL = "http://lab.portal.example/SpiderWeb_Paradise/index.php";

    // Use this for initialization
    void Start () {
        Input_PortalUrl.text = PortalURL;
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void OnPortalDropdownValueChanged(Dropdown target) {
        // Any other index leaves the field unchanged.
        if(target.value == 0) {
            Input_PortalUrl.text = PortalURL;
        }
        else if (target.value == 1) {
            Input_PortalUrl.text = ParadisePortalURL;
        }
    }

    public void GetAvailableLocationsFromPortalServer() {
        StartCoroutine(Run_GetAvailableLocationsFromPortalServer());
    }

    public IEnumerator Run_GetAvailableLocationsFromPortalServer() {
        string InputString = "<Root>" +
                                "<Server>" +
                                "<ID>1</ID>" +
                                "<Command>QueryServer</Command>" +
                                "<Game>aniComic</Game>" +
                                "<Version>1.00</Version>" +
                                "</Server>" +
                             "</Root>";


        WWWForm form = new WWWForm();
        // The whole XML is URL-escaped and sent as a single form field named "xml".
        form.AddField("xml", WWW.EscapeURL(InputString));

        Debug.Log(InputString);

        WWW www = new WWW(Input_PortalUrl.text, form);
        // Suspends the coroutine until the request finishes or fails.
        yield return www;

        // On failure both the result text and the dropdown are left unchanged.
        if (!string.IsNullOrEmpty(www.error)) {
            if (www.error.Contains("Couldn't resolve host")) {
            }
        } else {
            Debug.Log("Query Server Location: " + www.text);
            Result.text = www.text;

            Debug.Log(www.text);

            XmlDocument ResultXML = new XmlDocument();
            // LoadXml throws on a reply that is not well-formed XML, which ends the coroutine
            // before the dropdown is touched.
            ResultXML.LoadXml(www.text);
            XmlNodeList xnList = ResultXML.SelectNodes("/Root/Server/Gateway");

            List<string> LocationStrings = new List<string>();

            foreach (XmlNode xn in xnList) {
                // Each Gateway element is expected to have a Location child.
                string LocationString = xn["Location"].InnerText;
                LocationStrings.Add(LocationString);

                Debug.Log("Location : " + LocationString);
            }

            // Update the dropdown content after reading all possible locations
            if(LocationStrings.Count > 0) {
                // Clearing first makes the reply replace the options rather than add to them, and
                // a reply with no gateways leaves none.
                LocationDD.ClearOptions();
                LocationDD.AddOptions(LocationStrings);
            } else {
                LocationDD.ClearOptions();
            }
            
        }
    }

    public void QueryLocationServer() {
        // Guards against an empty dropdown, an index past the options and a blank entry.
        if (LocationDD.options.Count > LocationDD.value && !string.IsNullOrEmpty(LocationDD.options[LocationDD.value].text)) {
            StartCoroutine(Run_QueryLocationServer(LocationDD.options[LocationDD.value].text));
        } else {
            Result.text = "Query portal server first";
        }
    }

    public IEnumerator Run_QueryLocationServer(string Location) {
        string InputString = "<Root>" +
                                "<Server>" +
                                "<ID>1</ID>" +
                                "<Command>QueryServer</Command>" +
                                "<Game>aniComic</Game>" +
                                "<Location>" + Location + "</Location>" +
                                "<Version>1.00</Version>" +
                                "</Server>" +
                             "</Root>";


        WWWForm form = new WWWForm();
        form.AddField("xml", WWW.EscapeURL(InputString));

        Debug.Log(InputString);

        WWW www = new WWW(Input_PortalUrl.text, form);
        yield return www;

        if (!string.IsNullOrEmpty(www.error)) {
            Debug.Log(www.error);
            Debug.Log("Pass QueryServer");

            // Both cases show the error text.
            if (www.error.Contains("Couldn't resolve host")) {
                Result.text = www.error;
            } else {
                Result.text = www.error;
            }
        } else {
            Debug.Log("Query Server : " + www.text);
            Result.text = www.text;
        }
    }
}
