using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Data;

/// <summary>
/// Singleton MonoBehaviour kept across scene loads: it loads the stages, remembers which were played
/// and sends the waiting logs every frame.
/// </summary>
public class ApplicationControler : MonoBehaviour
{
    public StageId currentStage;
    HashSet<StageId> doneStages = new HashSet<StageId> ();

    private static ApplicationControler instance;
    /// <summary>
    /// Returns the one in the scene, else makes one on a new GameObject.
    /// </summary>
    public static ApplicationControler GetInstance ()
    {
        if (instance == null) {
            instance = FindObjectOfType<ApplicationControler> ();
        }
        if (instance == null) {
            instance = new GameObject ("ApplicationControler").AddComponent<ApplicationControler> ();
        }
        return instance;
    }

    void Awake ()
    {
        DontDestroyOnLoad (gameObject);
    }

    void Update ()
    {
        LogControler.GetInstance ().ManageFilesToSend ();
    }

    /// <summary>
    /// Counts the stage as done, sets the settings of that stage and loads its scene, named after it.
    /// </summary>
    public void LoadScene (StageId stage)
    {
        currentStage = stage;
        doneStages.Add (stage);
        StageSettingsControler.GetInstance ().InitStage ();
        SceneManager.LoadScene (stage.ToString ());
    }

    public bool IsAllDone ()
    {
        return doneStages.Count == Enum.GetValues (typeof (StageId)).Length;
    }
}
