using UnityEngine;

public class SquareControl : MonoBehaviour
{
    private float yLowLimit = - 5f;
	private AudioSource destroySound;
    private bool canMove;
    private bool dragging;
    private Collider2D colldr;
	private bool final;


    // Start is called before the first frame update
    void Start()
    {
        colldr = GetComponent<Collider2D>();
        canMove = false;
        dragging = false;

        destroySound = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
    	// Once a block has fallen below the limit, it is counted out once and then ignored until
    	// it is destroyed.
    	if(final == true) return;

        // remove the block if it is lower than the limit
        if(transform.position.y < yLowLimit)
        {
            final = true;
            GameControl.blockCount--;
            destroySound.Play();
            // The one-second delay lets the destroy sound play before the object is removed.
            Destroy(gameObject, 1f);
        }

        // game is over
        if(GameControl.gameState == 0)
        {
            return;
        }


        // we are playing
        Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if(Input.GetMouseButtonDown(0))
        {
            // Only the topmost collider under the pointer matches, so a press grabs at most that
            // one block.
            if(colldr == Physics2D.OverlapPoint(mousePos))
            {
                canMove = true;
            }
            else
            {
                canMove = false;
            }

            if(canMove)
            {
                dragging = true;
            }
        }

        if(dragging)
        {
            // While dragging, the block follows the pointer exactly, ignoring physics.
            transform.position = mousePos;
        }

        if(Input.GetMouseButtonUp(0))
        {
            canMove = false;
            dragging = false;
        }
    }
}
