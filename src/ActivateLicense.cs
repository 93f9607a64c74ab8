/*
 * Checks a license with a server from a UI screen and opens the Registration scene when the reply
 * reports success. UI buttons call the public handlers. The verify handler starts a coroutine that
 * builds a form from product values stored in PlayerPrefs, posts it, and parses the JSON reply.
 * The free-license handler only puts a new GUID into the input field, and the form never reads
 * that field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ActivateLicense : MonoBehaviour {

    public InputField txtLicense;
    
	// Use this for initialization
	void Start () {
        
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void onBackButtonPressed()
    {
        Debug.Log("onBackButtonPressed");
    }

    public void onFreeLicenseButtonPressed()
    {
        Debug.Log("onBackButtonPressed");
        // Concatenating with a string calls the GUID's default ToString, which gives 36
        // characters: 32 hex digits and 4 hyphens.
        txtLicense.text = string.Empty + System.Guid.NewGuid();
    }

    public void onVerifyLicenseButtonPressed()
    {
        Debug.Log("onVerifyLicenseButtonPressed");

        StartCoroutine(PostDataToVerifyLicense());
    }

    IEnumerator PostDataToVerifyLicense()
    {
        Debug.Log("PostDataToFreeLicense!");


        WWWForm form = new WWWForm();
        // These keys are written by FreeLicense.Start. If they were never set, GetString returns
        // its default, so the fields go out empty.
        form.AddField("product_permalink", PlayerPrefs.GetString("product_permalink"));
        form.AddField("platform", PlayerPrefs.GetString("platform"));
        form.AddField("product_name", PlayerPrefs.GetString("product_name"));
        form.AddField("source", "app");
        form.AddField("version", PlayerPrefs.GetString("version"));

        string url = "";

        UnityWebRequest www = UnityWebRequest.Post(url, form);
        www.chunkedTransfer = false;
        // The coroutine pauses here until the request finishes, so everything below runs on a
        // later frame.
        yield return www.SendWebRequest();
        Debug.Log("Response:" + www.downloadHandler.text);

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            Debug.Log("Form upload complete!");


            SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse(www.downloadHandler.text);

            Debug.Log("message : " + node["status"]["message"]);
            Debug.Log("code : " + node["status"]["code"]);



            // The check uses the top-level "success" flag, not the status code, which is only
            // logged. A missing or false flag leaves the user on this screen.
            if (node["success"] == true)
            {
                SceneManager.LoadScene("_app/Scenes/Registration");
            }
        }
    }
}
