/*
 * Runs a block-stacking round in three states. The start screen waits until the button calls
 * StartGame, which fills the prefab array, spawns one of each block, starts the sound and appends
 * a local timestamp to a log file. After that, each frame refreshes the info line and drops a
 * random block every five seconds. While playing, a one-second tick also counts the game timer
 * down and measures the stack height with a raycast. The static blockCount and gameState are
 * shared with SquareControl, which decrements the count when a block falls away and stops dragging
 * once gameState is 0.
 */
using UnityEngine;
using TMPro;

public class GameControl : MonoBehaviour
{
    /// <summary>
    /// Blocks currently alive: CreateBlock adds one and SquareControl removes one when a block
    /// drops below its limit.
    /// </summary>
    public static int blockCount;
    /// <summary>
    /// Every block spawned since the program began; nothing here lowers or resets it.
    /// </summary>
    public static int blockTotal;
	public static int gameState;				// -1 : Start screen  1 : Playing  0 : Game Over
	public TextMeshProUGUI gameOverText;
    public TextMeshProUGUI infoText;
    public TextMeshProUGUI quitButtonText;
    public Camera mainCamera;
    public GameObject square1;
    public GameObject square2;
    public GameObject square3;
    public GameObject square4;
    public GameObject square5;
    public GameObject circle1;
    public GameObject circle2;
    public GameObject capsule1;

    private GameObject[] blocks = new GameObject[8];
    /// <summary>
    /// Must equal the array length, because Random.Range(0, nbrOfBlocks) picks an index from 0 to
    /// 7.
    /// </summary>
    private int nbrOfBlocks = 8;
	private AudioSource backgroundSound;
	private float squareTimer;
	private float timerInterval = 5f;
	private float timer;
	private int cameraSize = 5;
	/// <summary>
	/// Seconds left in the round, lowered once per one-second tick.
	/// </summary>
	private int gameTimer = 200;
    private int maxBlocks;
    private float height;
    private string tmpText;
    private string versionInfo = "v?";

    private System.IO.FileInfo fi;

	// Start is called before the first frame update
	void Start()
	{
        quitButtonText.text = "Start";
        gameOverText.text = "";
        infoText.text = "";
		gameState = -1;

        // The version file is optional, and without it the label stays "v?".
        fi = new System.IO.FileInfo(Application.persistentDataPath + "/heap_version.txt");
        if(fi.Exists)
        {
            versionInfo = System.IO.File.ReadAllText(fi.FullName);
        }
	}

	// Update is called once per frame
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}

		// Before the game starts only Escape works, so the zoom keys, info text and timers all
		// wait.
		if(gameState < 0) // Start screen
		{
			return;
		}

        if(Input.GetKeyDown(KeyCode.Equals))
        {
            PlusButtonClicked();
        }

        if(Input.GetKeyDown(KeyCode.Minus))
        {
            MinusButtonClicked();
        }

        if(blockCount > maxBlocks)
        {
            maxBlocks = blockCount;
        }

        tmpText = "Blocks: " + blockCount.ToString() + "(" + maxBlocks.ToString() + ") / " + blockTotal.ToString();
        tmpText += "  Time: " + gameTimer.ToString() + "  Height: " + height.ToString();
        tmpText += "  (" + versionInfo + ")";
        infoText.text = tmpText;

		// Spawning comes before the game-over check, so blocks keep dropping after the timer runs
		// out.
		squareTimer -= Time.deltaTime;
		if(squareTimer <= 0)
		{
            squareTimer = timerInterval;
            CreateBlock(-1);
		}

		if(gameState == 0) // Game Over
		{
			return;
		}

		timer -= Time.deltaTime;
		if(timer <= 0f)
		{
			// The timer is reset to 1 instead of adding 1, so each tick lasts at least one second.
			timer = 1f;

			gameTimer -= 1;
			if(gameTimer <= 0)
			{
				gameState = 0;
				gameOverText.text = "Game Over !";
			}

            // Casting down from y=95 over 100 units reaches y=-5 at x=6.5. The first collider hit
            // is the top of the stack in that column.
            RaycastHit2D hit = Physics2D.Raycast(new Vector2(6.5f, 95f), Vector2.down, 100f); 
            if(hit.collider != null)
            {
                height = hit.collider.gameObject.transform.position.y + 3.5f;
                // Truncates to one decimal. For example, a hit at y=2.37 gives 5.87, then 58 after
                // the cast, then 5.8.
                height = (int) (height * 10f) / 10f;
            }
		}
    }

	private void CreateBlock(int i) 
	{
        float y;

        // A negative index means a timed random drop at y=10. Otherwise the block is an initial
        // spawn raised by its index, so i=3 lands at y=8.
        if(i < 0)
        {
            y = 10f;
        }
        else
        {
            y = 5f + i * 1f;
        }

        if(i < 0)
        {
            i = UnityEngine.Random.Range(0, nbrOfBlocks);
        }

        // The spawn x lies between -5 and -3.
        float x = -4f + UnityEngine.Random.Range(-1f, 1f);

        GameObject newBlock = Object.Instantiate(blocks[i], new Vector3(x, y, 0), Quaternion.identity);
        newBlock.transform.eulerAngles = Vector3.forward * Random.Range(0f, 180f);
        blockCount++;
        blockTotal++;
	}

	public void QuitButtonClicked()
	{
		if(gameState < 0) // Start screen
		{
			StartGame();
			return;
		}
		Application.Quit();
	}

	/// <summary>
	/// Zooms out by one unit of orthographic size and raises the camera 0.67 to keep the view's
	/// bottom edge roughly in place. The size has no upper bound.
	/// </summary>
	public void MinusButtonClicked()
	{
        float posX = mainCamera.transform.position.x;
        float posY = mainCamera.transform.position.y;
        float posZ = mainCamera.transform.position.z;

        cameraSize += 1;
        posY += 0.67f;
        mainCamera.orthographicSize = cameraSize;
        mainCamera.transform.position = new Vector3(posX, posY, posZ);
	}

    public void PlusButtonClicked()
    {
        // Stops at size 1 so the orthographic size never reaches zero.
        if(cameraSize <= 1)
        {
            return;
        }

        float posX = mainCamera.transform.position.x;
        float posY = mainCamera.transform.position.y;
        float posZ = mainCamera.transform.position.z;

        cameraSize -= 1;
        posY -= 0.67f;
        mainCamera.orthographicSize = cameraSize;
        mainCamera.transform.position = new Vector3(posX, posY, posZ);
    }

    private void StartGame()
    {
        blocks[0] = square1;
		blocks[1] = square2;
		blocks[2] = square3;
		blocks[3] = square4;
		blocks[4] = square5;
		blocks[5] = circle1;
		blocks[6] = circle2;
		blocks[7] = capsule1;

        // Creates one of each prefab, stacked at heights 5 through 12.
        for(int i=0; i<nbrOfBlocks; i++)
        {
            CreateBlock(i);
        }

        squareTimer = timerInterval;
        timer = 1f;
		gameState = 1;
		gameOverText.text = "";
		backgroundSound = GetComponent<AudioSource>();
		backgroundSound.Play();
        maxBlocks = 0;
        height = 0f;
        quitButtonText.text = "Quit";

        // The log is created if it is missing and then gets one timestamp line per game start.
        fi = new System.IO.FileInfo(Application.persistentDataPath + "/heap_log.txt");
        if(!fi.Exists)
        {
            using (System.IO.File.CreateText(fi.FullName))
            {
            }
        }
    
        using (System.IO.StreamWriter sw = System.IO.File.AppendText(fi.FullName)) 
        {
            System.DateTime currentDateTimeUtc = System.DateTime.UtcNow;
            System.DateTime currentDateTime = currentDateTimeUtc.ToLocalTime();
            sw.WriteLine(currentDateTime.ToString("dd-MM-yyyy HH:mm:ss"));
        } 
    }
}
