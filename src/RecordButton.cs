/*
 * Fills one results row from either a cloud Record or a StoryRecord. The caller assigns
 * cloudRecord or storyRecord, then calls the matching update method, which writes title, score and
 * accuracy into named child Text objects and passes the record to SetStars.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


using Karma = System.Collections.Generic.KeyValuePair<string, System.DateTime>;

public class RecordButton : MonoBehaviour {

    public string songTitle = string.Empty;
    public string score = string.Empty;
    public string songId;
    public StoryRecord storyRecord;
    public Record cloudRecord;
    GameObject Star1;
    GameObject Star2;
    GameObject Star3;

    void SetStars(StoryRecord r)
    {
        Star1 = transform.Find("Star_on_1").gameObject;
        Star2 = transform.Find("Star_on_2").gameObject;
        Star3 = transform.Find("Star_on_3").gameObject;
        // All stars are switched off first, so a row refreshed with a lower score drops stars it
        // showed before.
        Star1.SetActive(false);
        Star2.SetActive(false);
        Star3.SetActive(false);

        // Thresholds are strict and cumulative: PercentNotes 85 lights two stars, and exactly 70
        // lights none.
        if (r.PercentNotes > 70)
        {
            Star1.SetActive(true);
        }
        if (r.PercentNotes > 80)
        {
            Star2.SetActive(true);
        }
        if (r.PercentNotes > 90)
        {
            Star3.SetActive(true);
        }
    }


    public void updateDataCloud()
    {
        songId = cloudRecord.soundcloud_id; 
        transform.Find("Title").GetComponent<Text>().text = cloudRecord.title;
        transform.Find("Score").GetComponent<Text>().text = cloudRecord.score + string.Empty;
        transform.Find("Accuracy").GetComponent<Text>().text = cloudRecord.PercentNotes + " %";
        // Record derives from StoryRecord, so the cloud record fits SetStars' parameter.
        SetStars(cloudRecord);
    }

    public void updateDataStory()
    {       
        transform.Find("Title").GetComponent<Text>().text = storyRecord.title;
        transform.Find("Score").GetComponent<Text>().text = storyRecord.score + string.Empty;
        transform.Find("Accuracy").GetComponent<Text>().text = storyRecord.PercentNotes + " %";
        SetStars(storyRecord);
    }

} 
