/*
 * Holds scene references for a gacha crate sequence and moves reward objects along waypoint paths
 * with iTween. Each tween call first rewrites the shared `path` or `pathShort` waypoint transforms
 * in place, then passes them to `iTween.MoveTo`. As a result, a later call moves the waypoints
 * that an earlier call used.
 */
using UnityEngine;
using System.Collections.Generic;


// gacha crate influenced by rarity
public class GachaObjectSet : MonoBehaviour
{
    // chestrig
    public SkinnedMeshRenderer chestMesh;
    public GameObject blackPanel;
    public Animator chestAnim;

    // qusetion icon
    public GameObject questionObj1;
    public GameObject questionObj2;
    public Transform[] questionDests;
    public Transform questionZoom;
    public Transform questionHide;

    public Transform questionFloat;

    public UILabel iconNameLabel;
    public List<UITexture> uiTextures = new List<UITexture>();
    public List<UISprite> uiIconSprites = new List<UISprite>();
    public List<UITexture> uiRarityTexs = new List<UITexture>();
    public List<TrailRenderer> trails = new List<TrailRenderer>();
    public List<UILabel> uiItemCountLabels = new List<UILabel>();

    // gacha moving
    public Transform pathDestCoin;
    public Transform pathDestExp;
    public Transform pathDestGear;
    public Transform pathDestTreasure;

    public Transform spawnTr;
    public bool isResult;
    public Transform[] path;
    public Transform[] pathShort;

    // Use this for initialization
    void Start()
    {
        if (isResult)
            return;
    }

    void OnDrawGizmos()
    {
        // Draws the `path` waypoints in the Scene view, showing whatever positions the last
        // `PlayTweenAlongPath` call wrote.
        iTween.DrawPath(path);
    }

    /// <summary>
    /// `path` needs at least four waypoints, because index 0, indices 1 and 2, and the last index
    /// are all written. Any other inner waypoints keep their authored positions.
    /// </summary>
    public void PlayTweenAlongPath(float time, GameObject tweenObj, GachaObjectSet gachaObjSet,
        Transform moveStart, Transform moveDest)
    {
        // set path.
        path[path.Length - 1].transform.position = moveDest.position;
        path[0].transform.position = moveStart.position;

        for (int i = 1; i <= 2; ++i)
        {
            Transform pathTr = path[i];
            // Only the x of the inner points is interpolated. For example, start x 0 and
            // destination x 10 give 4 and 8. Their authored y and z stay as they are, so the scene
            // layout sets the arc's height.
            float posX = Mathf.Lerp(path[0].transform.position.x , path[path.Length - 1].transform.position.x , 0.4f * i);
            path[i].transform.position = new Vector3(posX , pathTr.transform.position.y ,
                pathTr.transform.position.z);
        }

        iTween.MoveTo(tweenObj, iTween.Hash("path", path, "time", time, "looktime", 0.6,
            "easetype", "easeInSine"));
    }

    public void PlayTweenAlongPathShort(float time, GameObject tweenObj, GachaObjectSet gachaObjSet,
    Transform moveStart, Transform moveEnd)
    {
        // set path.
        pathShort[0].transform.position = moveStart.position;
        // Only the two endpoints are moved, so the inner waypoints keep their authored positions.
        pathShort[pathShort.Length - 1].transform.position = moveEnd.position;

        iTween.MoveTo(tweenObj, iTween.Hash("path", pathShort, "time", time, "looktime", 0.6,
            "easetype", "easeInSine"));
    }

    // Update is called once per frame
    void Update()
    {
    }
}
