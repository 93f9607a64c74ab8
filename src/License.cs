/*
 * Picks the first screen at startup from values that earlier runs stored in PlayerPrefs. With no
 * instance id, it registers this install with the server and saves the returned id. With an id but
 * no user id, it sends the user to email entry. With both, it verifies the stored token and opens
 * the builder scene when the server accepts it, or the Email scene when it does not. This class
 * writes the instance id and OTP writes the user id and token, so a first run goes License, Email,
 * OTP, builder, and later runs can jump straight to the builder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class License : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Debug.Log("License!");
        Debug.Log("instance_uuid = " + PlayerPrefs.GetString("instance_uuid"));
        // Only whether a token exists is logged, never its value.
        Debug.Log("instance_token set = " + !string.IsNullOrEmpty(PlayerPrefs.GetString("instance_token")));
        

        string instance = PlayerPrefs.GetString("instance_uuid");
        // GetString returns an empty default for a key that was never set, so a first launch
        // always takes this registration branch.
        if (string.IsNullOrEmpty(instance))
        {
            Debug.Log("instanceUUID is null");
            StartCoroutine(PostDataForInstanceRegistration());
        }
        else
        {
            string userUUID = PlayerPrefs.GetString("user_uuid");

            if(string.IsNullOrEmpty(userUUID))
            {
                Debug.Log("userUUID is null");
                // This also covers the case of a registered instance whose user never finished OTP
                // verification.
                SceneManager.LoadScene("_app/Scenes/Email");
            }
            else
            {

                // check token validation
                Debug.Log("token check");
                StartCoroutine(PostDataForInstanceTokenVerification());
            }
        }
    }

    // Update is called once per frame
    void Update () {
		
	}


    IEnumerator PostDataForInstanceRegistration()
    {
        Debug.Log("PostDataForInstanceRegistration!");

        WWWForm form = new WWWForm();
        form.AddField("app_name", "Evdalix UTM Builder");
        form.AddField("app_permalink", "evdalix-utm-builder");
        // Concatenating with "" turns the RuntimePlatform enum into its name, for example
        // "WindowsPlayer".
        form.AddField("os", "" + Application.platform);

        string url = "https://k.evdalix.example/v2/instance_registration.php";

        using UnityWebRequest www = UnityWebRequest.Post(url, form);
        www.chunkedTransfer = false;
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

            

            // The id is saved only on an "ok" status. On any failure nothing is stored and no
            // scene loads, so the next launch tries registration again.
            if (node["status"]["code"] == "ok")
            {
                Debug.Log("instance : " + node["instance_uuid"]);
                
                PlayerPrefs.SetString("instance_uuid", node["instance_uuid"]);
                
                SceneManager.LoadScene("_app/Scenes/Email");
            }
        }
    }


    IEnumerator PostDataForInstanceTokenVerification()
    {
        Debug.Log("PostDataForInstanceTokenVerification!");

        WWWForm form = new WWWForm();
        form.AddField("app_name", "Evdalix UTM Builder");
        form.AddField("app_permalink", "evdalix-utm-builder");
        form.AddField("os", "" + Application.platform);

        // Both values come from earlier runs: the instance id from registration above and the
        // token from OTP.
        form.AddField("instance_uuid", "" + PlayerPrefs.GetString("instance_uuid"));
        form.AddField("instance_token", "" + PlayerPrefs.GetString("instance_token"));

        Debug.Log("instance_uuid = " + PlayerPrefs.GetString("instance_uuid"));
        Debug.Log("instance_token set = " + !string.IsNullOrEmpty(PlayerPrefs.GetString("instance_token")));


        string url = "https://k.evdalix.example/v2/verify_token.php";

        using UnityWebRequest www = UnityWebRequest.Post(url, form);
        www.chunkedTransfer = false;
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



            // Any non-"ok" status sends the user back to Email to get a new passcode and token. A
            // network or HTTP error only logs, and the scene stays where it is.
            if (node["status"]["code"] == "ok")
            {
                Debug.Log("instance : " + node["instance_uuid"]);
                
                SceneManager.LoadScene("_app/Scenes/UTM Builder");
            }
            else
            {
                SceneManager.LoadScene("_app/Scenes/Email");
            }
        }
    }
}
