/*
 * Configures the Parse client with either release or development credentials, then makes sure a
 * Parse user exists at startup. An existing authenticated user is reused; otherwise an anonymous
 * account is created by a REST POST, and its session token is adopted as the current user. Once a
 * user exists, Google Play Games sign-in runs, and its result decides which name goes to Unity
 * Analytics and Mixpanel. Awake must run before Start, because Start and CreateAnonUser read the
 * current* credential fields that Awake selects. ParseExtensions reads a user's non-public session
 * token by reflection.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using System.Threading.Tasks;
using System.Reflection;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using System.Text;
using UnityEngine.Cloud.Analytics;

public class ParseLoginScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points at whichever instance ran Awake last.
    /// </summary>
    public static ParseLoginScript instance;
    
    public Button leaderBoardButton;
    public Button leaderBoardButton2;

    public string applicationId;
    public string dotNetKey;
    public string restApiKey;
    /// <summary>
    /// Sent as a header on the anonymous-account request only when non-empty, cleared once that
    /// request is built, and refilled from the new user on success.
    /// </summary>
    public string sessionToken;

    public string devApplicationId;
    public string devDotNetKey;
    public string devRestApiKey;

    /// <summary>
    /// The credentials in effect, copied in Awake from the release fields or, in a debug build,
    /// from the dev fields.
    /// </summary>
    public string currentApplicationId;
    public string currentDotNetKey;
    public string currentRestApiKey;

    /// <summary>
    /// Set from the Parse username in Start, after anonymous creation, or in ProcessAuthentication
    /// when no social name is available.
    /// </summary>
    public string currentUserName;

    // Where anonymous accounts are created; the scene points it at its server.
    public string usersUrl = "https://api.parse.com/1/users";

    // This is our reference to the instantiated component.
    private ParseInitializeBehaviour parseInitializeBehaviour;

    private void Awake()
    {
        instance = this;

        // Each of the three values is first taken from the release field, then overwritten by the
        // dev field when Debug.isDebugBuild is true.
        currentApplicationId = applicationId;
        if (Debug.isDebugBuild)
        {
            currentApplicationId = devApplicationId;
        }

        currentRestApiKey = restApiKey;
        if (Debug.isDebugBuild)
        {
            currentRestApiKey = devRestApiKey;
        }

        currentDotNetKey = dotNetKey;
        if (Debug.isDebugBuild)
        {
            currentDotNetKey = devDotNetKey;
        }

        // Create the ParseInitializeBehaviour GameObject, 
        // then add the component to the GameObject.
        GameObject PIBObject = new GameObject("ParseInitializer");
        
        if (PIBObject != null)
        {
            parseInitializeBehaviour = PIBObject.AddComponent<ParseInitializeBehaviour>();

            if (parseInitializeBehaviour != null)
            {
                // Set the appId and dotnetKey for your ParseInitializeBehaviour component
                parseInitializeBehaviour.dotnetKey = currentDotNetKey;
                parseInitializeBehaviour.applicationID = currentApplicationId;
                // Keeps the initializer object alive across scene loads.
                DontDestroyOnLoad(PIBObject);
            }
        }

        // Initializes the client directly with the same id and key that were handed to the
        // component.
        ParseClient.Initialize(currentApplicationId, currentDotNetKey);
    }       

    /// <summary>
    /// Yields two frames before reading ParseUser.CurrentUser.
    /// </summary>
    IEnumerator Start()
    {       
        yield return null;
        yield return null;        

        ParseUser user = ParseUser.CurrentUser;                    
        // A missing or unauthenticated user leads to a new anonymous account. Otherwise the stored
        // username seeds Mixpanel, MATInit and the account log before social sign-in.
        if(user == null || user.IsAuthenticated == false) {
            Debug.Log("creating anon user...");
            CreateAnonUser();                                    
        } else {
            Mixpanel.DistinctID = ParseUser.CurrentUser.Username;
            MATInit.Init(ParseUser.CurrentUser.Username);
            //custome analytics
            Stats.Log("Account login: " + user.Username, "accounts");
            LoginSocial();
            currentUserName = ParseUser.CurrentUser.Username;                         
        }
    }

    void LoginSocial()
    {
        // ProcessAuthentication receives the success flag of this sign-in.
        PlayGamesPlatform.Instance.localUser.Authenticate(ProcessAuthentication);
    }

    public void ProcessAuthentication(bool success)
    {
        string socialName = null;
        if (success) {
            //log success
            Stats.Log("Social logged: " + PlayGamesPlatform.Instance.localUser.userName, "accounts");
            socialName = PlayGamesPlatform.Instance.localUser.userName;
        } else {
            //log failure
            Stats.Log("Social login fail", "accounts");
        }    
        // On failed sign-in, or when the social name is null, the Parse username is used instead;
        // currentUserName is only updated in this fallback.
        if (socialName == null) {
            socialName = ParseUser.CurrentUser.Username;
            currentUserName = socialName;
        }

        UnityAnalytics.SetUserId(socialName);

        // The same name is sent under two keys in one Mixpanel user update.
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("$name", socialName);
        dict.Add("Leaderboard_User_Name", socialName);

        Mixpanel.SendUser(dict);
    }

    void FriendsLoaded(bool success)
    {
        if (success)
        {
        }
    }
   
    public void CreateAnonUser()
    {
        // One random GUID is both the Mixpanel distinct ID and the anonymous auth id, so the new
        // account is keyed by it.
        Guid g = Guid.NewGuid();
        string guidString = g.ToString();

        Mixpanel.DistinctID = guidString;
        MATInit.Init(guidString);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("X-Parse-Application-Id", currentApplicationId);
        headers.Add("X-Parse-REST-API-Key", currentRestApiKey);
        if (string.IsNullOrEmpty(sessionToken) == false) {
            headers.Add("X-Parse-Session-Token", sessionToken);
        }
        headers.Add("Content-Type", "application/json");

        // The body encodes as {"authData":{"anonymous":{"id":<guid>}}} plus the _noBody and
        // _method fields.
        Hashtable data = new Hashtable();
        data["authData"] = new Hashtable();
        (data["authData"] as Hashtable)["anonymous"] = new Hashtable();
        ((data["authData"] as Hashtable)["anonymous"] as Hashtable)["id"] = guidString;

        data["_noBody"] = false;
        data["_method"] = "POST";        

        string jsonData = JsonSerializer.Encode(data);

        // ASCII is enough here because the GUID and the fixed keys are plain ASCII.
        byte[] pData = Encoding.ASCII.GetBytes(jsonData.ToCharArray());
        // Supplying post data makes WWW send a POST to usersUrl with these headers.
        WWW request = new WWW(usersUrl, pData, headers);

        // Cleared after the headers are built; it is set again only when the account is created
        // and adopted.
        sessionToken = null;        

        StartCoroutine(WaitForRequest(request));
    }

    /// <summary>
    /// Every failure path logs and ends the coroutine without retrying, leaving no current user.
    /// </summary>
    private IEnumerator WaitForRequest(WWW www)
    {
        yield return www;

        if (www.error == null)
        {
            if(www.text != null)
            {
                // The cast assumes the response body is a JSON object.
                Hashtable responseData = (Hashtable)JsonSerializer.Decode(www.text);
                if (responseData.ContainsKey("error"))
                {
                    Debug.Log(responseData);
                    Debug.Log("Failed to create anon account");
                }
                else
                {
                    string stok = (string)responseData["sessionToken"];
                    Debug.Log ("token received");
                    // The token is persisted before BecomeAsync is started.
                    PlayerPrefs.SetString("ParseSessionToken", stok);
                    PlayerPrefs.Save();

                    // A coroutine cannot await, so it polls once per frame until the task
                    // completes.
                    Task<ParseUser> taskBecomeUser = ParseUser.BecomeAsync(stok);
                    while (!taskBecomeUser.IsCompleted) {
                        yield return null;
                    }

                    Debug.Log ("taskBecomeUser.IsCompleted");

                    // On a fault, each flattened inner exception is logged, and social login is
                    // skipped.
                    if (taskBecomeUser.Exception != null) {
                        Debug.Log ("Exception  Extra details:");
                        if (taskBecomeUser.Exception.Flatten().InnerExceptions.Count > 0)
                        {
                            Debug.Log("  Extra details:");
                            foreach (Exception ex in taskBecomeUser.Exception.Flatten().InnerExceptions)
                            {
                                Debug.Log(String.Format("    message: {0}      StackTrace: {1}", "'" + ex.Message + "'", ex.StackTrace));
                            }
                        }
                        yield break;
                    }

                    ParseUser u = ParseUser.CurrentUser;
                    if (!ReferenceEquals(u, null))
                    {
                        // Read back through the reflection extension below, so a later
                        // CreateAnonUser call sends it as the session header.
                        sessionToken = ParseExtensions.GetSessionToken(u);                        
                        Stats.Log("Account creation: " + u.Username, "accounts");
                        currentUserName = u.Username;
                        LoginSocial();
                        Debug.Log("Success to create anon account : " + u.Username);
                    }
                    else
                    {
                        Debug.Log("Failed to create anon account : User = null ... ");
                    }
                }
            }
            else
            {
                Debug.Log ("No text returned");
                Debug.Log("Failed to create anon account");
            }
        }
        else
        {
            Debug.Log(www.error);
            Debug.Log("Failed to create anon account");
        }
    }    
}

public static class ParseExtensions
{
    public static string GetSessionToken(this ParseUser user)
    {
        // Looks up the non-public instance property named SessionToken on ParseUser.
        PropertyInfo sessionTokenProperty =
            typeof(ParseUser).GetProperty("SessionToken",
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);

        return (string)sessionTokenProperty.GetValue(user, null);
    }
}
