/*
 * Gives each spawned ball a random colour and reports to the ct_movement on the object named
 * catching_thing: any collision counts as a catch and removes the ball, and leaving view uncaught
 * reports a miss.
 */
using UnityEngine;

public class ballCollision : MonoBehaviour
{
    public ct_movement Script;
    public bool catched;
    public SpriteRenderer SpriteRenderer;

    // Use this for initialization
    void Start()
    {
        Script = GameObject.Find("catching_thing").GetComponent<ct_movement>();
        SpriteRenderer = this.gameObject.GetComponent<SpriteRenderer>();
        SpriteRenderer.color = Random.ColorHSV();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        Script.BallHit();
        // Set before Destroy so that any later invisibility callback for this ball does not report
        // a miss.
        catched = true;
        Destroy(this.gameObject);
    }

    void OnBecameInvisible()
    {
        Debug.Log("Became invisible");
            if (catched == false){
                Debug.Log("Not catched");
                Script.BallMissed();
            }    
        Destroy(this.gameObject);
    }
}
