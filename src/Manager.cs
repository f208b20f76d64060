/*
 * Runs the game's whole front end from one MonoBehaviour. A page state machine covers the boot
 * fade, title, save-slot list, name input, options and in-game screens: Update switches on the
 * canvas for the current page, and FixedUpdate advances the frame counters and the per-page logic.
 * At Start the save slots are read from PlayerPrefs into a list of serialized games. Picking a
 * slot either deserializes and deploys a saved MyGame or creates a new one after name input, and
 * leaving the game saves it back. During play, UI button handlers queue closures on touchCommands,
 * and FixedUpdateGame runs them before game.Update, so game state changes only in the fixed step.
 * The item menu (shop, items, equipment and status pages) reads touch events through
 * VerticalScrollPanel objects, which hold the scroll offset, fling speed and selected row, and its
 * row views are rebuilt from game.player.items whenever the inventory changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UI = UnityEngine.UI;
using UnityEngine;
using Random = System.Random;
using UnityEngine.UI;
using Metrogue;
using Utility;

/// <summary>
/// Awake publishes the static instance, and the static game field holds the running session; game
/// is assigned only by StartContinueGame or OnClickStart, so the in-game methods below assume one
/// of those has run.
/// </summary>
public class Manager : MonoBehaviour
{
    /// <summary>
    /// Handed to MonsterData.LoadContent in Start, before any slot is deserialized or a game is
    /// created.
    /// </summary>
    [SerializeField]
    private Sprite[] monsterSprites;

    /// <summary>
    /// Handed to ItemKindInfo.LoadContent in Start; CreateItemInfo later takes each row icon from
    /// item.kindInfo.texture.
    /// </summary>
    [SerializeField]
    private Sprite[] itemSprites;

    /// <summary>
    /// The current screen. Update turns on the canvas that matches it and dispatches per-page
    /// drawing, and FixedUpdate dispatches per-page logic for Boot, SlotList and Game. ChangePage
    /// refreshes the strings for Title and NameInput on entry.
    /// </summary>
    private enum Page
    {
        Boot,
        Title,
        SlotList,
        NameInput,
        Game,
        Option,
        ScoreBoard,
    }

    /// <summary>
    /// Assigned in Awake, so it can be used from any Start method that runs after this component
    /// has awakened.
    /// </summary>
    public static Manager instance;

    [SerializeField]
    private Entity_StringList stringList;

    [SerializeField]
    private Text textFps;

    [SerializeField]
    private TileManager tileManager;

    [SerializeField]
    private InputPanel menuInputPanel;

    [SerializeField]
    public DownScrollTextBox textBox;

    [SerializeField]
    public InputPanel inputPanel;

    [SerializeField]
    public PromptPanel promptPanel;

    [SerializeField]
    public MiniMapTexture miniMapTexture;

    [SerializeField]
    private RectTransform statusBannerRoot;

    [SerializeField]
    private Text textStatusBanner1;

    [SerializeField]
    private Text textStatusBanner2;

    /// <summary>
    /// Eased toward 1 when any status text exists and toward 0 otherwise. The banner root is raised
    /// by (1 - statusBannerY) * 32 units, so 0 moves it fully out of view and 1 shows it in place.
    /// </summary>
    private float statusBannerY;

    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private Button buttonMenu;

    [SerializeField]
    private MenuPanel menuPanel;

    [SerializeField]
    private RectTransform pageTitlesRoot;

    [SerializeField]
    private Camera cameraView;

    /// <summary>
    /// Side of the square RenderTexture that cameraView draws into. The view canvas scale is this
    /// size over 480, so 960 gives a scale factor of 2 and 480 gives 1.
    /// </summary>
    [SerializeField]
    private int renderTextureSize;

    /// <summary>
    /// Every entry shows the same render texture. UpdateGame indexes the first four, so the array
    /// needs at least four entries: index 0 is the normal view, and all four are enabled as offset
    /// copies while the player is asleep.
    /// </summary>
    [SerializeField]
    private RawImage[] rawImagesMain;

    [SerializeField]
    private ViewCamera viewCamera;

    [SerializeField]
    private CanvasScaler viewCanvasScaler;

    /// <summary>
    /// Enabled each UpdateGame only while game.player.isPoisoned is true.
    /// </summary>
    [SerializeField]
    private UnityStandardAssets.ImageEffects.ColorCorrectionRamp colorCorrectRamp;

    public static MyGame game;

    [SerializeField]
    private InfoPanel infoPanel;

    [SerializeField]
    private GameObject itemRowMiniPrefab;

    [SerializeField]
    private GameObject itemRowPrefab;

    [SerializeField]
    private RectTransform shopItemRoot;

    [SerializeField]
    private Image shopItemCursor;

    [SerializeField]
    private RectTransform itemRoot;

    [SerializeField]
    private Image itemCursor;

    [SerializeField]
    private RectTransform equipRoot;

    [SerializeField]
    private Image equipCursor;

    /// <summary>
    /// Incremented once per FixedUpdate. It drives the status-row pulse, the swing and sleep
    /// offsets of the main view, and the once-per-step guard in UpdateGame.
    /// </summary>
    int totalFrame;

    /// <summary>
    /// Shop, item and equip lists share one geometry (scrollViewY, scrollViewHeight, itemHeight)
    /// and are created in Start; slotScroll uses its own geometry from CreateSlots.
    /// </summary>
    VerticalScrollPanel shopScroll;
    VerticalScrollPanel itemScroll;
    VerticalScrollPanel equipScroll;
    VerticalScrollPanel slotScroll;

    /// <summary>
    /// Which target the current item-menu drag controls. The first FreeDrag after a Press decides
    /// it from the drag direction, and it stays fixed until DragComplete puts it back to Idle.
    /// </summary>
    ItemMenuDrag itemMenuDrag;

    [SerializeField]
    private RectTransform pageShop;

    [SerializeField]
    private RectTransform pageItem;

    [SerializeField]
    private RectTransform pageEquip;

    [SerializeField]
    private RectTransform pageStatus;

    /// <summary>
    /// Indexed by (int)PageType, so the order set in Awake must follow the enum: Shop, Item, Equip,
    /// Status.
    /// </summary>
    private RectTransform[] pageTransforms;

    [SerializeField]
    private RectTransform commandShop;

    [SerializeField]
    private RectTransform commandItem;

    [SerializeField]
    private RectTransform commandEquip;

    [SerializeField]
    private RectTransform commandStatus;

    /// <summary>
    /// Same indexing as pageTransforms: each entry is the command bar for the page with the same
    /// PageType value.
    /// </summary>
    private RectTransform[] commandTransforms;

    /// <summary>
    /// Pages present in the current menu session, built anew by OpenItemMenu. Shop is included only
    /// when the menu opens at a shop, so entry 0 is either Shop or Item.
    /// </summary>
    List<PageType> pageList;
    /// <summary>
    /// Position in pageList, not a PageType value; map it through pageList before using it to index
    /// pageTransforms or textTitles.
    /// </summary>
    int pageIndex;
    /// <summary>
    /// Horizontal offset of the page strip from its resting place, in 480-unit page widths. A
    /// positive value shows part of the next page and a negative value part of the previous one. It
    /// eases back to 0 whenever pageCapture is false.
    /// </summary>
    float pageX;
    /// <summary>
    /// True while a finger is dragging the pages sideways; it holds pageX in place by skipping the
    /// easing in FixedUpdateItemMenu.
    /// </summary>
    bool pageCapture;

    [SerializeField]
    private RectTransform Canvas1;

    [SerializeField]
    private RectTransform Canvas2;

    [SerializeField]
    private RectTransform Canvas3;

    [SerializeField]
    private RectTransform CanvasBoot;

    [SerializeField]
    private RectTransform CanvasTitle;

    [SerializeField]
    private RectTransform CanvasSlotList;

    [SerializeField]
    private RectTransform CanvasNameInput;

    [SerializeField]
    private RectTransform CanvasOption;

    [SerializeField]
    private Image imageBootFade;

    /// <summary>
    /// Brightness of the boot screen from 0 to 1, computed in Update. FixedUpdate leaves the Boot
    /// page only after this has dropped below one colour step.
    /// </summary>
    private float bootFade;

    [SerializeField]
    private CommandButton buttonGame;

    [SerializeField]
    private CommandButton buttonOptions;

    [SerializeField]
    private CommandButton buttonWebsite;

    [SerializeField]
    private Text textTitleNameInput;

    [SerializeField]
    private Text textInfoNameInput;

    [SerializeField]
    private Text textNameNameInput;

    [SerializeField]
    private Text textNoticeNameInput;

    [SerializeField]
    private CommandButton buttonRandom;

    [SerializeField]
    private Text textColorNameInput;

    [SerializeField]
    private CommandButton buttonStartNameInput;

    [SerializeField]
    private CommandButton buttonCancelNameInput;

    [SerializeField]
    private Text textTitleSlot;

    [SerializeField]
    private RectTransform slotRowRoot;

    [SerializeField]
    private GameObject slotRowPrefab;

    [SerializeField]
    private Image slotCursor;

    [SerializeField]
    private InputPanel slotInputPanel;

    [SerializeField]
    private Image imageScrollBarSlot;

    [SerializeField]
    private CommandButton buttonCancelSlot;

    [SerializeField]
    private CommandButton buttonStartSlot;

    [SerializeField]
    private CommandButton buttonCreateSlot;

    private float slotScrollSY;
    private float slotScrollY;
    private float slotSpeedY;

    [SerializeField]
    private RectTransform confirmDialog;

    [SerializeField]
    private Text confirmText;

    [SerializeField]
    private CommandButton buttonCancelDialog;

    [SerializeField]
    private CommandButton buttonEraseDialog;

    [SerializeField]
    private CommandButton buttonJapanese;

    [SerializeField]
    private CommandButton buttonEnglish;

    [SerializeField]
    private Text textTutorial;

    [SerializeField]
    private CommandButton buttonTutorialOn;

    [SerializeField]
    private CommandButton buttonTutorialOff;

    [SerializeField]
    private Text textTitleOptions;

    [SerializeField]
    private CommandButton buttonCancelOptions;

    /// <summary>
    /// Loaded from PlayerPrefs in Awake and changed from the options page; Update shows the prompt
    /// panel only while this is true and a game is on screen.
    /// </summary>
    public static bool isTutorial;

    [SerializeField]
    private InputField inputFieldName;

    [SerializeField]
    private Text textInputNameCount;

    [SerializeField]
    private Transform colorListRoot;

    [SerializeField]
    private GameObject colorButtonPrefab;

    [SerializeField]
    private RectTransform colorCursor;

    [SerializeField]
    private RawImage imageNamePrefix;

    [SerializeField]
    private RawImage imageColorPrefix;

    [SerializeField]
    private Text textFloor;

    [SerializeField]
    private Text textLevel;

    [SerializeField]
    private Text textItem;

    [SerializeField]
    private Text textFood;

    [SerializeField]
    private Text textGold;

    [SerializeField]
    private Text textHp;

    [SerializeField]
    private Image imageHpBarDamage;

    [SerializeField]
    private Image imageHpBar;

    [SerializeField]
    private Image imageExpBar;

    /// <summary>
    /// Idle means the next FreeDrag chooses the target. ShopList and ItemList scroll a list, and
    /// MenuPage slides the pages sideways.
    /// </summary>
    enum ItemMenuDrag
    {
        Idle,
        ShopList,
        ItemList,
        EquipList,
        MenuPage,
    }

    /// <summary>
    /// Disable is set after a hold opens the erase dialog. While it holds, FreeDrag events do
    /// nothing, so the rest of that gesture cannot scroll the list until DragComplete or the next
    /// Press sets it back to Idle.
    /// </summary>
    enum SlotListDrag
    {
        Idle,
        SlotList,
        Disable,
    }

    // class VerticalScrollPanel
    private class VerticalScrollPanel
    {
        /// <summary>
        /// scrollSY is the raw offset that drags and fling speed act on. scrollY is the displayed
        /// offset: it equals scrollSY inside the valid range and is compressed past either end,
        /// which gives a rubber-band overshoot.
        /// </summary>
        private float scrollSY;
        private float scrollY;
        /// <summary>
        /// Fling velocity in units per fixed step. Update adds it to scrollSY and then decays it by
        /// 5 percent.
        /// </summary>
        private float speedY;

        /// <summary>
        /// Top and height of the visible list band, in the same touch coordinates that GetItemIndex
        /// receives. Touches outside this band select nothing.
        /// </summary>
        public int scrollViewY;
        public int scrollViewHeight;
        public int itemHeight;
        public int itemCount;
        /// <summary>
        /// Row index, or -1 for no selection. Update clamps it to itemCount - 1, so a list that
        /// shrinks leaves it on the last row, or at -1 when the list is empty.
        /// </summary>
        public int itemSelectedIndex;

        /// <summary>
        /// A new panel starts empty, with no row selected and both scroll offsets at 0.
        /// </summary>
        public VerticalScrollPanel(int scrollViewY, int scrollViewHeight, int itemHeight)
        {
            this.scrollViewY = scrollViewY;
            this.scrollViewHeight = scrollViewHeight;
            this.itemHeight = itemHeight;
            this.itemCount = 0;
            this.itemSelectedIndex = -1;
        }

        public float ScrollSY
        {
            get { return scrollSY; }
        }

        public float ScrollY
        {
            get { return scrollY; }
        }

        /// <summary>
        /// Clears the selection and any fling but keeps the current scroll offset.
        /// </summary>
        public void Reset()
        {
            itemSelectedIndex = -1;
            speedY = 0f;
        }

        public void Stop()
        {
            speedY = 0f;
        }

        /// <summary>
        /// Touch y grows downward, as GetItemIndex assumes, so a finger moving down (positive
        /// deltaY) lowers the offset and shows earlier rows. Any fling is cancelled so the list
        /// follows the finger exactly.
        /// </summary>
        public void Drag(float deltaY)
        {
            scrollSY -= deltaY;
            speedY = 0f;
        }

        /// <summary>
        /// The sign is flipped in the same way as Drag, so after release the list keeps moving in
        /// the direction the finger travelled.
        /// </summary>
        public void Flick(float velocityY)
        {
            speedY = -velocityY;
        }

        /// <summary>
        /// Advances one fixed step: applies and decays the speed, then derives the displayed offset
        /// with overshoot. Take 10 rows of 54 in a 408 view: the maximum offset is 132. A raw
        /// offset of 150 is shown at 132 + 18^0.9, about 145.5. If the list is not being dragged,
        /// the raw offset is then pulled back to 132 + 18 * 0.75 = 145.5.
        /// </summary>
        public void Update(bool isDrag)
        {
            // Runs before any scrolling so the selection stays valid after items are removed; with
            // itemCount 0 this becomes -1.
            itemSelectedIndex = Mathf.Min(itemSelectedIndex, itemCount - 1);
            float rebound = 0.9f;

            float prevY = scrollSY;
            scrollSY += speedY;
            // A list shorter than the view gives a maximum of 0. Both ends then coincide, and any
            // offset springs back to the top: 3 rows of 54 is 162 against 408, so the maximum is
            // 0.
            float maxScrollSY = Mathf.Max(0, itemHeight * itemCount - scrollViewHeight);

            speedY *= 0.95f;
            // If applying the speed did not move the offset, for example because the speed is
            // already 0 or too small to change the float, the fling is stopped outright.
            if(prevY == scrollSY) { speedY = 0f; }

            scrollY = scrollSY;
            // Above the first row the shown offset is compressed: a raw -20 is drawn at about
            // -14.8. When not dragging, the raw offset also shrinks by a quarter each step, so it
            // settles back to 0.
            if(scrollY < 0f)
            {
                speedY *= rebound;
                scrollY = -Mathf.Pow(-scrollY, 0.9f);
                if(!isDrag) { scrollSY *= 0.75f; }
            }
            // Uses >= so the exact maximum also passes through here; there the overshoot term is
            // 0^0.9 = 0 and nothing changes.
            if(scrollY >= maxScrollSY)
            {
                speedY *= rebound;
                scrollY = maxScrollSY + Mathf.Pow(scrollY - maxScrollSY, 0.9f);
                if(!isDrag) { scrollSY = maxScrollSY + (scrollSY - maxScrollSY) * 0.75f; }
            }
        }

        /// <summary>
        /// Maps a touch y to a row by adding the scroll offset. With scrollY 100 and a touch 30
        /// units below the band top, (100 + 30) / 54 = 2.4 floors to row 2. A touch outside the
        /// band, or below the last row, gives -1.
        /// </summary>
        public int GetItemIndex(float y)
        {
            if(y < scrollViewY || y >= scrollViewY + scrollViewHeight) { return -1; }

            int itemIndex = Mathf.FloorToInt((scrollY + y - scrollViewY) / itemHeight);

            if(itemIndex >= itemCount) { return -1; }
            return itemIndex;
        }
    }

    /// <summary>
    /// Refreshes localized text for the two pages that set it on entry, then switches. pageFrame
    /// restarts at 0, so timers such as the boot fade count from the moment the page changed.
    /// </summary>
    private void ChangePage(Page page)
    {
        if(page == Page.NameInput)
        {
            SetLanguageNameInput();
        }
        if(page == Page.Title)
        {
            SetLanguageTitle();
        }
        this.page = page;
        this.pageFrame = 0;
    }

    /// <summary>
    /// Shared item-list geometry: the visible band runs from 63 to 471 in the 480-unit menu, so 408
    /// / 54 shows about seven and a half rows. The scroll bar sits at x 474, just right of the
    /// rows.
    /// </summary>
    static readonly int scrollViewY = 63;
    static readonly int scrollViewHeight = 408;
    static readonly int itemHeight = 54;
    static readonly int scrollBarX = 474;
    static readonly int scrollBarWidth = 4;
    /// <summary>
    /// Vertical spacing of the mini equipment rows in the info panel; row i sits at -34 * i.
    /// </summary>
    static readonly int infoEquipHeight = 34;
    private Transform menuRoot { get { return menuPanel.transform; } }

    /// <summary>
    /// Row pools: rows are created on demand and then reused. Rows past the current list length are
    /// hidden, not destroyed, so a pool only grows.
    /// </summary>
    List<ItemRow> shopItemRows = new List<ItemRow>();
    List<ItemRow> itemRows = new List<ItemRow>();
    List<ItemRow> equipRows = new List<ItemRow>();
    List<ItemRow> infoEquipRows = new List<ItemRow>();

    /// <summary>
    /// The totalFrame value UpdateGame last ran for. It starts at -1 so the first call always runs.
    /// </summary>
    int updateTotalFrame = -1;
    /// <summary>
    /// Button handlers queue closures here instead of acting at once. FixedUpdateGame runs them
    /// before game.Update, so inventory and mode changes happen only in the fixed step.
    /// </summary>
    Queue<Action> touchCommands = new Queue<Action>();

    /// <summary>
    /// Sets the 60 fps target and the static singletons first. The sound manager starts muted. The
    /// page and command arrays are built in PageType order, and the clear count, language and
    /// tutorial flag are read from PlayerPrefs before Start uses StringResource.
    /// </summary>
    void Awake()
    {
        Application.targetFrameRate = 60;
        instance = this;
        SoundManager.instance = new SoundManager(audioSource);
        SoundManager.instance.isMute = true;
        pageTransforms = new RectTransform[]
        {
            pageShop, pageItem, pageEquip, pageStatus
        };

        commandTransforms = new RectTransform[]
        {
            commandShop, commandItem, commandEquip, commandStatus
        };
        clearCount = PlayerPrefs.GetInt("clearCount", 0);
        LoadLanguage();
        LoadTutorial();
    }

    /// <summary>
    /// Order matters: the render texture is wired to every main image, and strings and content are
    /// loaded before the slots are deserialized. LoadGameS must fill games before CreateSlots
    /// builds a row for each entry. It ends on the Boot page and calls Update directly, so the
    /// right canvases are active before the first frame is drawn.
    /// </summary>
    void Start()
    {
        renderTexture = new RenderTexture(renderTextureSize, renderTextureSize, 0);
        cameraView.targetTexture = renderTexture;
        for(int i = 0; i < rawImagesMain.Length; i++)
        {
            rawImagesMain[i].texture = renderTexture;
        }
        // Scales the 480-unit design to the texture: a 960 texture gives a factor of 2.
        viewCanvasScaler.scaleFactor = renderTextureSize / 480.0f;

        SoundManager.instance.LoadAllSe();
        StringResource.Initialize(stringList);
        MonsterData.LoadContent(monsterSprites);
        ItemKindInfo.LoadContent(itemSprites);

        // Lays the accent colours out as a 7-column grid of up to three rows. Index 9 is column 2,
        // row 1, placed at (120, -60). UpdateNameInput uses the same index-to-cell mapping for the
        // cursor.
        for(int y = 0; y < 3; y++)
        {
            for(int x = 0; x < 7; x++)
            {
                int index = y * 7 + x;
                if(index < Info.accentColors.Length)
                {
				   	var colorButton = colorButtonPrefab.InstantiateGetComponent<ColorButton>(colorListRoot);
				   	colorButton.rectTransform.anchoredPosition = new Vector2(x * 60, -y * 60);
                    colorButton.imageColor.color = Info.accentColors[index];
                    colorButton.manager = this;
                    colorButton.index = index;
                }
            }
        }
        shopScroll = new VerticalScrollPanel(scrollViewY, scrollViewHeight, itemHeight);
        itemScroll = new VerticalScrollPanel(scrollViewY, scrollViewHeight, itemHeight);
        equipScroll = new VerticalScrollPanel(scrollViewY, scrollViewHeight, itemHeight);
        // Default text in the name field before the player types or rolls a random name.
        inputFieldName.text = StringResource.GetString("NameInputAnonymous");
        LoadGameS();
        CreateSlots();
        // The erase dialog starts hidden; only OpenConfirmDialog shows it.
        CloseConfirmDialog();
        ChangePage(Page.Boot);
        Update();
    }

    /// <summary>
    /// Saves only when the app is being paused while a game is on screen. Resuming does nothing
    /// here.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        Debug.Log("OnApplicationPause " + pauseStatus);
        if(pauseStatus)
        {
            if(page == Page.Game)
            {
                game.Save();
            }
        }
    }

    /// <summary>
    /// One-time setup shared by every game session in this run: it creates the five equipment rows
    /// and the draw context. The flag stops rows from being created twice when the player returns
    /// from the slot list. The menu root is switched on here, and ResetGame, which both start paths
    /// call next, switches it off again.
    /// </summary>
    void InitPageGame()
    {
        if(isGameInitialized)
		{
			return;
		}
        menuRoot.gameObject.SetActive(true);
        pageEquip.gameObject.SetActive(true);

        CreateEquipItemRows();

        drawContext = new DrawContext(tileManager);
        isGameInitialized = true;
    }

    RenderTexture renderTexture;
    bool isGameInitialized = false;

    /// <summary>
    /// Per-session clearing: hides the menu, empties the log box and any queued menu touches, fills
    /// the menu button captions from the current language, and labels the status rows.
    /// </summary>
    void ResetGame()
    {
        menuRoot.gameObject.SetActive(false);

        textBox.Clear();
        menuInputPanel.touchEventQueue.Clear();

        // 최초로 게임을 열 때까지 메뉴 버튼 문자열이 초기화되지 않으니 null이 들어가있음
        menuPanel.buttonBuy.text = StringResource.GetString("GameButtonBuy");
        menuPanel.buttonDrop.text = StringResource.GetString("GameButtonDrop");
        menuPanel.buttonEquip.text = StringResource.GetString("GameButtonEquip");
        menuPanel.buttonIdentify.text = StringResource.GetString("GameButtonIdentify");
        menuPanel.buttonSell.text = StringResource.GetString("GameButtonSell");
        menuPanel.buttonThrow.text = StringResource.GetString("GameButtonThrow");
        menuPanel.buttonEquipEquipOut.text = StringResource.GetString("GameButtonUnEquip");
        menuPanel.buttonItemEquipOut.text = StringResource.GetString("GameButtonUnEquip");
        menuPanel.buttonUse.text = StringResource.GetString("GameButtonUse");

        InitializeStatus();
    }

    /// <summary>
    /// Needs a selected slot whose games entry is not null. The game is named with the slot's
    /// PlayerPrefs key and deployed before the page switches. FixedUpdateGame then runs once at
    /// once, so the first drawn frame already reflects a processed game step.
    /// </summary>
    void StartContinueGame()
    {
        game = games[slotIndex].ToMyGame();
        game.gameName = gameName;
        InitPageGame();
        ResetGame();
        game.Deploy();
        ChangePage(Page.Game);
        FixedUpdateGame();
    }

    /// <summary>
    /// The player's target colour at half alpha, used for the shop, item and equip selection
    /// cursors.
    /// </summary>
    private Color cursorColor { get { Color color = game.player.targetColor; color.a = 0.5f; return color; } }
    private Color slotCursorColor { get { return new Color(0f, 0.5f, 1f, 0.5f); } }

    private int GetEquipItemCount()
    {
        int count = 0;
        foreach(var item in game.player.items)
        {
            if(item.isEquip) { count++; }
        }
        return count;
    }

    /// <summary>
    /// Builds five equipment rows 54 units apart (row 2 at -108) and five mini rows 34 apart for
    /// the info panel. UpdateItemMenu and UpdateInfoEquip index exactly these five, so at most five
    /// equipped items are shown.
    /// </summary>
    void CreateEquipItemRows()
    {
        for(int i = 0; i < 5; i++)
        {
            var itemRow = itemRowPrefab.InstantiateGetComponent<ItemRow>(equipRoot, new Vector3(11f, -itemHeight * i));
            equipRows.Add(itemRow);
            itemRow.textEquip.text = "E";

            var miniItemRow = itemRowMiniPrefab.InstantiateGetComponent<ItemRow>(infoPanel.equipRoot, new Vector3(0f, -infoEquipHeight * i));
            infoEquipRows.Add(miniItemRow);
        }
    }

    /// <summary>
    /// Rebuilds the item rows from the inventory and, when equipChange is true, the equipment rows
    /// too. Rows are reused by position and created as the list grows: 12 items with 10 pooled rows
    /// adds rows at -540 and -594. Both selections are clamped: removing the last of five items
    /// with row 4 selected leaves row 3, and an empty list gives -1.
    /// </summary>
    void UpdateItemMenu(bool equipChange)
    {
        int itemIndex = itemScroll.itemSelectedIndex;

        List<ItemInfo> equipList = new List<ItemInfo>();

        int count = 0;
        foreach(Item item in game.player.items)
        {
            // Built with isSell true, so in a shop each identified item shows its sell price.
            var info = CreateItemInfo(item, true);

            if(item.isEquip) { equipList.Add(info); }

            ItemRow row;
            if(count >= itemRows.Count)
            {
                row = itemRowPrefab.InstantiateGetComponent<ItemRow>(itemRoot, new Vector3(11f, -itemHeight * count));
                itemRows.Add(row);
            }
            // Read from the pool after any creation, so the new row, appended at position count,
            // is the one filled in.
            row = itemRows[count++];

            row.textEquip.text = info.Equip;
            row.imageTile.color = info.Color;
            row.imageIcon.sprite = info.Texture;
            row.textName.text = info.Text;
            row.textInfo.text = info.SubText;
            row.gameObject.SetActive(true);
        }
        for(int i = count; i < itemRows.Count; i++)
        {
            itemRows[i].gameObject.SetActive(false);
        }

        if(itemIndex >= count) { itemIndex = count - 1; }
        itemScroll.itemSelectedIndex = itemIndex;

        // Equipped items keep inventory order, so equipment row k is the k-th equipped item. Rows
        // past the equipped count are hidden.
        if(equipChange)
        {
            int equipSelectedIndex = equipScroll.itemSelectedIndex;
            for(int i = 0; i < 5; i++)
            {
                var row = equipRows[i];
                if(i < equipList.Count)
                {
                    row.gameObject.SetActive(true);
                    row.imageTile.color = equipList[i].Color;
                    row.imageIcon.sprite = equipList[i].Texture;
                    row.textName.text = equipList[i].Text;
                    row.textInfo.text = string.Empty;
                }
                else
                {
                    row.gameObject.SetActive(false);
                }
            }
            if(equipSelectedIndex >= equipList.Count) { equipSelectedIndex = equipList.Count - 1; }
            equipScroll.itemSelectedIndex = equipSelectedIndex;
        }

        // Runs after the selection is clamped, because the button layout reads the selected row.
        UpdateItemButtonEnable();
        UpdateStatusPage();
    }

    /// <summary>
    /// Called every UpdateGame. It fills the info panel's five mini rows with the equipped items in
    /// inventory order, and gives unused rows a dark tile, no icon and no text.
    /// </summary>
    void UpdateInfoEquip()
    {
        List<Item> equips = new List<Item>();
        foreach(Item item in game.player.items)
        {
            if(item.isEquip) { equips.Add(item); }
        }
        for(int i = 0; i < 5; i++)
        {
            var row = infoEquipRows[i];
            if(i < equips.Count)
            {
                var info = CreateItemInfo(equips[i], true);
                row.imageTile.color = info.Color;
                row.imageIcon.enabled = true;
                row.imageIcon.sprite = info.Texture;
                row.imageIcon.rectTransform.localScale = new Vector3(1f, 1f, 1f + UnityEngine.Random.value * 0.01f);
                row.textName.text = info.Text;
            }
            else
            {
                row.imageTile.color = new Color(0.1254902f, 0.1254902f, 0.1254902f);
                row.imageIcon.enabled = false;
                row.imageIcon.sprite = null;
                row.textName.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Greys each shop row the player cannot afford. It indexes shopItemRows by shop position, so
    /// it relies on UpdateShopItem having created a row for every shop item.
    /// </summary>
    void UpdateShopItemGold()
    {
        if(game.isShop)
        {
            for(int i = 0; i < game.shopItems.Count; i++)
            {
                var row = shopItemRows[i];
                row.textName.color = game.player.gold < game.shopItems[i].buyGold ? Color.gray : Color.white;
                row.textInfo.color = game.player.gold < game.shopItems[i].buyGold ? Color.gray : Color.white;
            }
        }
    }

    /// <summary>
    /// Rebuilds the shop rows in the same pooled way as UpdateItemMenu. The left column shows the
    /// stock count, for example 3, or "*" when stockCount is 0. Rows are greyed when gold is below
    /// item.gold.
    /// </summary>
    void UpdateShopItem()
    {
        int itemIndex = shopScroll.itemSelectedIndex;
        int count = 0;

        foreach(Item item in game.shopItems)
        {
            var info = CreateItemInfo(item, false);
            info.Equip = item.stockCount != 0 ? item.stockCount.ToString() : "*";

            ItemRow row;
            if(count >= shopItemRows.Count)
            {
                row = itemRowPrefab.InstantiateGetComponent<ItemRow>(shopItemRoot, new Vector3(11f, -itemHeight * count));
                shopItemRows.Add(row);
            }
            row = shopItemRows[count++];

            row.textEquip.text = info.Equip;
            row.imageTile.color = info.Color;
            row.imageIcon.sprite = info.Texture;
            row.textName.text = info.Text;
            row.textInfo.text = info.SubText;

            Color color = game.player.gold < item.gold ? Color.gray : Color.white;
            row.textName.color = color;
            row.textInfo.color = color;
            row.gameObject.SetActive(true);
        }
        for(int i = count; i < shopItemRows.Count; i++)
        {
            shopItemRows[i].gameObject.SetActive(false);
        }

        if(itemIndex >= count) { itemIndex = count - 1; }
        shopScroll.itemSelectedIndex = itemIndex;
    }

    /// <summary>
    /// Builds one row's display data. A name beginning with "scroll of", "potion of", "amulet of",
    /// "rod of" or "ring of" loses its first word and the following space, so "ring of X" becomes
    /// "of X". Prices appear only in a shop and only for identified items: the sell price when
    /// isSell is true, otherwise the buy price.
    /// </summary>
    private ItemInfo CreateItemInfo(Item item, bool isSell)
    {
        string equip = item.Equip;
        string name = item.NameWithCount;
        if(name.IndexOf("scroll of") == 0) { name = name.Substring(7); }
        else if(name.IndexOf("potion of") == 0) { name = name.Substring(7); }
        else if(name.IndexOf("amulet of") == 0) { name = name.Substring(7); }
        else if(name.IndexOf("rod of") == 0) { name = name.Substring(4); }
        else if(name.IndexOf("ring of") == 0) { name = name.Substring(5); }
        string subName = string.Empty;
        if(game.isShop)
        {
            if(!item.isIdentified)
            {
                subName = string.Empty;
            }
            else if(isSell)
            {
                subName = item.sellGold.ToString() + "G";
            }
            else
            {
                subName = item.buyGold.ToString() + "G";
            }
        }

        return new ItemInfo(equip, item.color, item.kindInfo.texture, name, subName);
    }

    /// <summary>
    /// Sets which action buttons are visible and enabled for the selected inventory row. After a
    /// game is cleared only a disabled Use and a disabled Drop remain visible. Identify and
    /// shop-identify are placed beside the selected row, at y = 10.5 + row y: the row at -162 puts
    /// them at -151.5.
    /// </summary>
    void UpdateItemButtonEnable()
    {
        if(game.isGameClear)
        {
            menuPanel.buttonDrop.isVisible = true;
            menuPanel.buttonIdentify.isVisible = false;
            menuPanel.buttonUse.isEnable = false;
            menuPanel.buttonUse.isVisible = true;
            menuPanel.buttonEquip.isVisible = false;
            menuPanel.buttonItemEquipOut.isVisible = false;
            menuPanel.buttonSell.isVisible = false;
            menuPanel.buttonShopIdentify.isVisible = false;
            menuPanel.buttonThrow.isEnable = false;
            menuPanel.buttonDrop.isEnable = false;
            menuPanel.buttonSell.isEnable = false;
            menuPanel.buttonIdentify.isEnable = false;
            return;
        }

        bool isShop = game.isShop;
        menuPanel.buttonDrop.isVisible = !isShop;

        int itemIndex = itemScroll.itemSelectedIndex;

        if(itemIndex >= 0)
        {
            var item = game.player.items[itemIndex];
            var row = itemRows[itemIndex];
            var rowPos = row.GetComponent<RectTransform>().anchoredPosition;

            // Outside shops, Identify appears only when the player wears an item with id "oJudge"
            // and the selected item is unidentified.
            menuPanel.buttonIdentify.isVisible = !isShop && game.player.isEquipRing("oJudge") && !item.isIdentified;
            menuPanel.buttonIdentify.GetComponent<RectTransform>().anchoredPosition = new Vector2(321f, 10.5f + rowPos.y);
            // Arrows can be used only while a bow is equipped; other kinds follow their
            // kindInfo.enableUse flag.
            if(item.itemKind == ItemKind.Arrow)
            {
                menuPanel.buttonUse.isEnable = game.player.equipBow != null;
            }
            else
            {
                menuPanel.buttonUse.isEnable = item.kindInfo.enableUse;
            }
            menuPanel.buttonThrow.isEnable = true;
            menuPanel.buttonDrop.isEnable = true;
            menuPanel.buttonIdentify.isEnable = !item.isIdentified;
            menuPanel.buttonShopIdentify.isVisible = isShop && !item.isIdentified;
            // Shop identify stays visible for an unidentified item but is enabled only when gold
            // covers MyGame.shopIdentifyGold.
            menuPanel.buttonShopIdentify.isEnable = game.player.gold >= MyGame.shopIdentifyGold;
            menuPanel.buttonShopIdentify.text = StringResource.GetString("GameIdentify") + MyGame.shopIdentifyGold.ToString() + "G";
            menuPanel.buttonShopIdentify.GetComponent<RectTransform>().anchoredPosition = new Vector2(321f, 10.5f + rowPos.y);

            menuPanel.buttonSell.isEnable = item.isIdentified && !item.isEquip;
            menuPanel.buttonSell.isVisible = isShop;

            // Equippable kinds swap the Use button for Equip or Unequip, depending on whether the
            // item is already equipped.
            if(item.kindInfo.enableEquip)
            {
                menuPanel.buttonUse.isVisible = false;
                menuPanel.buttonEquip.isVisible = !item.isEquip;
                menuPanel.buttonItemEquipOut.isVisible = item.isEquip;
                menuPanel.buttonItemEquipOut.isEnable = true;
            }
            else
            {
                menuPanel.buttonUse.isVisible = true;
                menuPanel.buttonEquip.isVisible = false;
                menuPanel.buttonItemEquipOut.isVisible = false;
            }
        }
        else
        {
            menuPanel.buttonIdentify.isVisible = false;
            menuPanel.buttonUse.isEnable = false;
            menuPanel.buttonUse.isVisible = true;
            menuPanel.buttonEquip.isVisible = false;
            menuPanel.buttonItemEquipOut.isVisible = false;
            menuPanel.buttonSell.isVisible = isShop;
            menuPanel.buttonShopIdentify.isVisible = false;
            menuPanel.buttonThrow.isEnable = false;
            menuPanel.buttonDrop.isEnable = false;
            menuPanel.buttonSell.isEnable = false;
            menuPanel.buttonIdentify.isEnable = false;
        }
    }

    /// <summary>
    /// Buy is enabled only when a shop row is selected and the player's gold reaches its buy price.
    /// </summary>
    void UpdateShopItemButtonEnable()
    {
        if(shopScroll.itemSelectedIndex >= 0)
        {
            menuPanel.buttonBuy.isEnable = game.player.gold >= game.shopItems[shopScroll.itemSelectedIndex].buyGold;
        }
        else
        {
            menuPanel.buttonBuy.isEnable = false;
        }
    }

    /// <summary>
    /// Unequip on the equipment page needs a selected row and is disabled once the game is cleared.
    /// </summary>
    void UpdateEquipButtonEnable()
    {
        if(equipScroll.itemSelectedIndex >= 0)
        {
            menuPanel.buttonEquipEquipOut.isEnable = !game.isGameClear;
        }
        else
        {
            menuPanel.buttonEquipEquipOut.isEnable = false;
        }
    }

    /// <summary>
    /// Fills only the label column of the status page; UpdateStatusPage fills the values.
    /// </summary>
    void InitializeStatus()
    {
        menuPanel.statusPage.statusRowFloor.textName.text = StringResource.GetString("GameFloor");
        menuPanel.statusPage.statusRowLevel.textName.text = StringResource.GetString("GameLevel");
        menuPanel.statusPage.statusRowExp.textName.text = StringResource.GetString("GameExp");
        menuPanel.statusPage.statusRowHp.textName.text = StringResource.GetString("GameHp");
        menuPanel.statusPage.statusRowFood.textName.text = StringResource.GetString("GameFood");
        menuPanel.statusPage.statusRowGold.textName.text = StringResource.GetString("GameGold");
        menuPanel.statusPage.statusRowTurn.textName.text = StringResource.GetString("GameTurn");
        menuPanel.statusPage.statusRowScore.textName.text = StringResource.GetString("GameScore");
    }

    /// <summary>
    /// Shows the values, including exp as current over needed for the current level. The score row
    /// appears only after the game is cleared.
    /// </summary>
    void UpdateStatusPage()
    {
        menuPanel.statusPage.textName.text = game.player.name;
        menuPanel.statusPage.statusRowFloor.textValue.text = game.floorTextJp;
        menuPanel.statusPage.statusRowLevel.textValue.text = game.player.level.ToString();
        menuPanel.statusPage.statusRowExp.textValue.text = game.player.exp.ToString() + "/" + Player.NeedExp(game.player.level).ToString();
        menuPanel.statusPage.statusRowHp.textValue.text = game.player.hp.ToString() + "/" + game.player.hpMax.ToString();
        menuPanel.statusPage.statusRowFood.textValue.text = game.player.food.ToString();
        menuPanel.statusPage.statusRowGold.textValue.text = game.player.gold.ToString();
        menuPanel.statusPage.statusRowTurn.textValue.text = game.turnCount.ToString();
        if(game.isGameClear)
        {
            menuPanel.statusPage.statusRowScore.gameObject.SetActive(true);
            menuPanel.statusPage.statusRowScore.textValue.text = game.GetFinalScore().ToString();
        }
        else
        {
            menuPanel.statusPage.statusRowScore.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Colours a stat value by the sign of its change counter: green hue 0.333 for a rise, red hue
    /// 0 for a fall, white when it is 0. The pulsing component cycles every 8 fixed frames, because
    /// (totalFrame &lt;&lt; 13) &amp; 0xffff steps 8192 per frame. At totalFrame 2 the phase is
    /// 0.25, the sine is 1, pulse is 0.75 and the Lerp gives 0.875. Lerp clamps, so negative pulses
    /// bottom out at 0.5.
    /// </summary>
    void UpdateInfoStatusRow(StatusRow infoStatusRow, string name, string value, bool isUp, int changeFrame)
    {
        Color color = Color.white;
        float pulse = Mathf.Sin(Mathf.PI * 2 * ((this.totalFrame << 13) & 0xffff) / 65536f) * 0.5f + 0.25f;
        float brightness = Mathf.Lerp(0.5f, 1f, pulse);

        if(changeFrame > 0)
        {
            color = new Hsv(0.333f, brightness, 1f).ToColor();
        }
        else if(changeFrame < 0)
        {
            color = new Hsv(0f / 360f, brightness, 1f).ToColor();
        }

        infoStatusRow.textName.text = name;
        infoStatusRow.textValue.text = value;
        infoStatusRow.textValue.color = color;
        infoStatusRow.textArrow.enabled = isUp;
    }

    /// <summary>
    /// Luck is drawn with no arrow and a change value of 0, so it never flashes.
    /// </summary>
    void UpdateInfoStatusRows()
    {
        UpdateInfoStatusRow(infoPanel.statusRowAttack, StringResource.GetString("GameAP"), game.player.AttackPoint.ToString(), game.player.tempApTurn > 0, game.player.changeFrameAp);
        UpdateInfoStatusRow(infoPanel.statusRowDefense, StringResource.GetString("GameAC"), game.player.ArmorClass.ToString(), game.player.tempAcTurn > 0, game.player.changeFrameAc);
        UpdateInfoStatusRow(infoPanel.statusRowAgility, StringResource.GetString("GameAG"), game.player.Agility.ToString(), game.player.tempAgTurn > 0, game.player.changeFrameAg);
        UpdateInfoStatusRow(infoPanel.statusRowLuck, StringResource.GetString("GameLP"), game.player.LuckPoint.ToString(), false, 0);
    }

    /// <summary>
    /// Refuses with an alert sound when at a shop while the player is unseen. At a shop it marks
    /// the shop prompt done and sorts the inventory with an Item as comparer. It then builds the
    /// page list, starts on page 0 with no slide, and enters ItemMenuOpen.
    /// </summary>
    void OpenItemMenu()
    {
        bool isShop = game.isShop;

        if(isShop && game.player.isUnseen)
        {
            SoundManager.instance.PlaySe(Se.alert1);
            return;
        }
        SoundManager.instance.PlaySe(Se.bubble_slow_open);
        if(isShop)
        {
            game.SetEndPrompt(MyGame.Prompt.Shop);
            game.player.items.Sort(new Item());
        }

        pageList = new List<PageType>();
        if(isShop) { pageList.Add(PageType.Shop); }
        pageList.Add(PageType.Item);
        pageList.Add(PageType.Equip);
        pageList.Add(PageType.Status);

        pageIndex = 0;
        pageX = 0f;
        pageCapture = false;

        menuRoot.gameObject.SetActive(true);
        pageShop.gameObject.SetActive(isShop);
        pageItem.gameObject.SetActive(true);
        pageEquip.gameObject.SetActive(true);
        pageStatus.gameObject.SetActive(true);

        game.gameMode = GameMode.ItemMenuOpen;
        game.gameModeFrame = 0;

        if(isShop) { UpdateShopItem(); }
        // Both lists are filled before the button states are computed, because those states read
        // the rebuilt rows and the clamped selections.
        UpdateItemMenu(true);
        UpdateEquipButtonEnable();
        if(isShop) { UpdateShopItemButtonEnable(); }
        // Only the shop selection is cleared on each opening; the item and equip selections carry
        // over from the last time the menu was open.
        shopScroll.Reset();

        if(!isShop)
        {
            commandShop.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Plays the close sound and clears any queued menu touches. The mode in effect at the call is
    /// kept in nextGameMode. OnPressBackButton and OnClickMenu set Normal first, while ThrowItem
    /// and UseItem leave the menu mode in place, and OnClickMenu later checks for Normal to tell a
    /// plain close from the others.
    /// </summary>
    void CloseItemMenu()
    {
        SoundManager.instance.PlaySe(Se.bubble_slow_close);
        menuInputPanel.touchEventQueue.Clear();
        game.nextGameMode = game.gameMode;
        game.gameMode = GameMode.ItemMenuClose;
        game.gameModeFrame = 0;
        game.ClearGestures();
    }

    /// <summary>
    /// Runs when the game raises isCloseMenu, after the close animation; only then is the menu root
    /// hidden.
    /// </summary>
    void CloseItemMenuFinish()
    {
        menuInputPanel.touchEventQueue.Clear();
        menuRoot.gameObject.SetActive(false);
    }

    // FixedUpdateで行うべきものと
    // ユーザーインターフェース関連(Update)のものを分けながら作る

    void FixedUpdate()
    {
        // pageFrame counts fixed steps since the last ChangePage. On Boot the title appears after
        // more than 120 steps, once Update has faded bootFade below 1/255.
        totalFrame++;
        pageFrame++;
        switch(page)
        {
            case Page.Game:
                FixedUpdateGame();
                break;

            case Page.Boot:
                if(pageFrame > 30 * 4)
                {
                    if(bootFade < (1f / 255f))
                    {
                        ChangePage(Page.Title);
                    }
                } break;

            case Page.SlotList:
                FixedUpdateSlot();
                break;
        }
    }

    /// <summary>
    /// The order matters. Attack, armour and agility are read first so changes can be detected.
    /// Queued button commands run next, then the game's open and close requests, then game.Update.
    /// Input panels, the info-equipment flag and the change counters follow.
    /// </summary>
    void FixedUpdateGame()
    {
        int attackPoint = game.player.AttackPoint;
        int armorClass = game.player.ArmorClass;
        int agility = game.player.Agility;

        while(touchCommands.Count > 0)
        {
            var command = touchCommands.Dequeue();
            command();
            // Stops as soon as a command leaves the game page, for example the back button calling
            // ExitGame, so nothing after it acts on a game that has just been saved.
            if(page != Page.Game) { return; }
        }

        // ゲーム内部のメニューに関する処理
        if(game.isOpenMenu)
        {
            game.isOpenMenu = false;
            OpenItemMenu();
        }
        if(game.isCloseMenu)
        {
            game.isCloseMenu = false;
            CloseItemMenuFinish();
        }
        // Detects the transition to cleared across this step, so the persisted clear count rises
        // once per game, not every frame.
        bool isLastClear = game.isGameClear;
        game.Update();
        if(!isLastClear && game.isGameClear)
        {
            clearCount++;
            PlayerPrefs.SetInt("clearCount", clearCount);
            PlayerPrefs.Save();
        }
        // The menu's input panel takes touches while the menu is open or opening. During closing
        // and normal play the map input panel is active.
        menuInputPanel.gameObject.SetActive(isMenuOpenAndOpening);
        inputPanel.gameObject.SetActive(!isMenuOpenAndOpening);

        if(isMenuOpened) { FixedUpdateItemMenu(); }

        bool isInfoEquipVisible;
        // The equipment info is shown on the Equip page, or on the Item page when the selected
        // item is equippable or is a scroll with one of the three listed ids; never after a clear.
        if(game.gameMode == GameMode.ItemMenu || game.gameMode == GameMode.ItemMenuOpen)
        {
            isInfoEquipVisible = false;
            if(pageList[pageIndex] == PageType.Equip)
            {
                isInfoEquipVisible = true;
            }
            else if(pageList[pageIndex] == PageType.Item && itemScroll.itemSelectedIndex >= 0)
            {
                var item = game.player.items[itemScroll.itemSelectedIndex];
                if(item.kindInfo.enableEquip)
                {
                    isInfoEquipVisible = true;
                }
                else if(item.itemKind == ItemKind.Scroll)
                {
                    if(item.id == "sWeapon" || item.id == "sArmor" || item.id == "sShield")
                    {
                        isInfoEquipVisible = true;
                    }
                }
            }
            game.infoEquipOn = !game.isGameClear && isInfoEquipVisible != false;
        }
        else
        {
            game.infoEquipOn = false;
        }
        if(game.infoEquipFrame > 0) { game.infoEquipFrame--; }
        // With logSlideY at 0.5 the log box moves down 40 units; at 1 it moves 80.
        textBox.offsetY = -80f * game.logSlideY;
        textBox.isEnable = game.infoWindow == InfoWindow.Log;

        // Flash length in fixed frames. The sign stores the direction for UpdateInfoStatusRow; the
        // value itself is counted down elsewhere.
        int changeStatusFrame = 120;
        // Compared with the values read before this step's commands and game.Update: attack going
        // from 5 to 7 sets +120, which UpdateInfoStatusRow shows in green.
        if(game.player.AttackPoint > attackPoint)
        {
            game.player.changeFrameAp = changeStatusFrame;
        }
        else if(game.player.AttackPoint < attackPoint)
        {
            game.player.changeFrameAp = -changeStatusFrame;
        }
        if(game.player.ArmorClass > armorClass)
        {
            game.player.changeFrameAc = changeStatusFrame;
        }
        else if(game.player.ArmorClass < armorClass)
        {
            game.player.changeFrameAc = -changeStatusFrame;
        }
        if(game.player.Agility > agility)
        {
            game.player.changeFrameAg = changeStatusFrame;
        }
        else if(game.player.Agility < agility)
        {
            game.player.changeFrameAg = -changeStatusFrame;
        }

        UpdateInfoStatusRows();
    }

    void ScrollIntoViewItemList(int index)
    {
    }

    void ScrollIntoViewShopItemList(int index)
    {
    }

    /// <summary>
    /// Counts are set before touches are handled, so GetItemIndex respects the current list
    /// lengths. They are set again afterwards, because a double tap can buy, use or equip items and
    /// change the lists.
    /// </summary>
    void FixedUpdateItemMenu()
    {
        int shopBeforeIndex = shopScroll.itemSelectedIndex;
        int itemBeforeIndex = itemScroll.itemSelectedIndex;
        int equipBeforeIndex = equipScroll.itemSelectedIndex;

        shopScroll.itemCount = game.shopItems.Count;
        itemScroll.itemCount = game.player.items.Count;
        equipScroll.itemCount = GetEquipItemCount();


        // Touches are handled only while the menu is fully open. During opening they stay queued,
        // and CloseItemMenu clears them.
        if(game.gameMode == GameMode.ItemMenu)
        {
            while(menuInputPanel.touchEventQueue.Count > 0)
            {
                TouchEvent touch = menuInputPanel.touchEventQueue.Dequeue();
                switch(touch.type)
                {
                    // A new press resets the drag kind and stops any fling on the shop and item
                    // lists.
                    case TouchEventType.Press:
                        {
                            itemMenuDrag = ItemMenuDrag.Idle;
                            shopScroll.Stop();
                            itemScroll.Stop();
                        }
                        break;

                    case TouchEventType.FreeDrag:
                        {
                            if(itemMenuDrag == ItemMenuDrag.Idle)
                            {
                                // A drag counts as vertical when its y motion exceeds half its x
                                // motion (dx 10 and dy 6 gives 5 < 6, so vertical). On the Equip
                                // or Status page a vertical drag matches no list, the drag kind
                                // stays Idle, and the next FreeDrag decides again.
                                float r = 0.5f;
                                if(Mathf.Abs(touch.delta.x) * r < Mathf.Abs(touch.delta.y))
                                {
                                    if(pageList[pageIndex] == PageType.Shop)
                                    {
                                        itemMenuDrag = ItemMenuDrag.ShopList;
                                    }
                                    else if(pageList[pageIndex] == PageType.Item)
                                    {
                                        itemMenuDrag = ItemMenuDrag.ItemList;
                                    }
                                }
                                else
                                {
                                    itemMenuDrag = ItemMenuDrag.MenuPage;
                                }
                            }

                            if(itemMenuDrag == ItemMenuDrag.ShopList)
                            {
                                shopScroll.Drag(touch.delta.y);
                            }
                            else if(itemMenuDrag == ItemMenuDrag.ItemList)
                            {
                                itemScroll.Drag(touch.delta.y);
                            }
                            else if(itemMenuDrag == ItemMenuDrag.MenuPage)
                            {
                                // Subtracts the x motion, so dragging left increases pageX and
                                // uncovers the next page.
                                pageCapture = true;
                                pageX -= touch.delta.x;
                            }
                        } break;

                    case TouchEventType.DragComplete:
                        {
                            if(itemMenuDrag == ItemMenuDrag.ShopList)
                            {
                                shopScroll.Flick(touch.delta.y);
                            }
                            else if(itemMenuDrag == ItemMenuDrag.ItemList)
                            {
                                itemScroll.Flick(touch.delta.y);
                            }
                            else if(itemMenuDrag == ItemMenuDrag.MenuPage)
                            {
                                pageCapture = false;
                                // Projects the release ten steps ahead and changes page past half
                                // a page width. With pageX 150 and a final dx of -12 the
                                // projection is 270, above 240: the next page becomes current, and
                                // pageX becomes -330, which then eases to 0 as the slide. Both
                                // directions wrap around pageList.
                                float projectSteps = 10f;
                                float projectedPageX = pageX - touch.delta.x * projectSteps;
                                if(projectedPageX > 480f / 2f)
                                {
                                    pageIndex = (pageIndex + 1) % pageList.Count;
                                    pageX -= 480f;
                                    game.SetEndPrompt(MyGame.Prompt.PageSlide);
                                }
                                else if(projectedPageX < -480f / 2f)
                                {
                                    pageIndex = (pageIndex - 1 + pageList.Count) % pageList.Count;
                                    pageX += 480f;
                                    game.SetEndPrompt(MyGame.Prompt.PageSlide);
                                }
                                // The page sound plays on every release of a sideways drag, even
                                // when the page does not change.
                                SoundManager.instance.PlaySe(Se.page);
                            }
                            itemMenuDrag = ItemMenuDrag.Idle;
                        } break;

                    // Release and Hold both select the row under the finger on the current page; a
                    // touch outside the rows sets the selection to -1.
                    case TouchEventType.Release:
                        {
                            if(pageList[pageIndex] == PageType.Shop)
                            {
                                shopScroll.itemSelectedIndex = shopScroll.GetItemIndex(touch.position.y);
                            }
                            else if(pageList[pageIndex] == PageType.Item)
                            {
                                itemScroll.itemSelectedIndex = itemScroll.GetItemIndex(touch.position.y);
                            }
                            else if(pageList[pageIndex] == PageType.Equip)
                            {
                                equipScroll.itemSelectedIndex = equipScroll.GetItemIndex(touch.position.y);
                            }
                        } break;

                    case TouchEventType.Hold:
                        {
                            if(pageList[pageIndex] == PageType.Shop)
                            {
                                shopScroll.itemSelectedIndex = shopScroll.GetItemIndex(touch.position.y);
                            }
                            else if(pageList[pageIndex] == PageType.Item)
                            {
                                itemScroll.itemSelectedIndex = itemScroll.GetItemIndex(touch.position.y);
                            }
                            else if(pageList[pageIndex] == PageType.Equip)
                            {
                                equipScroll.itemSelectedIndex = equipScroll.GetItemIndex(touch.position.y);
                            }
                        } break;

                    // A single tap does nothing here; the Release that comes with it has already
                    // moved the selection.
                    case TouchEventType.Tap:
                        break;

                    // A double tap acts on the row already selected by the Release events before
                    // it.
                    case TouchEventType.DoubleTap:
                        {
                            if(pageList[pageIndex] == PageType.Shop)
                            {
                                if(shopScroll.itemSelectedIndex >= 0)
                                {
                                    DoubleTapShopItemList();
                                }
                            }
                            else if(pageList[pageIndex] == PageType.Item)
                            {
                                if(itemScroll.itemSelectedIndex >= 0)
                                {
                                    DoubleTapItemList();
                                }
                            }
                            else if(pageList[pageIndex] == PageType.Equip)
                            {
                                if(equipScroll.itemSelectedIndex >= 0)
                                {
                                    DoubleTapEquipList();
                                }
                            }
                        } break;
                }
            }
        }

        // A select sound plays whenever a list's selection moves to a row, but not when it is
        // cleared.
        if(shopBeforeIndex != shopScroll.itemSelectedIndex && shopScroll.itemSelectedIndex >= 0)
        {
            SoundManager.instance.PlaySe(Se.select1);
        }
        if(itemBeforeIndex != itemScroll.itemSelectedIndex && itemScroll.itemSelectedIndex >= 0)
        {
            SoundManager.instance.PlaySe(Se.select1);
        }
        if(equipBeforeIndex != equipScroll.itemSelectedIndex && equipScroll.itemSelectedIndex >= 0)
        {
            SoundManager.instance.PlaySe(Se.select1);
        }

        shopScroll.itemCount = game.shopItems.Count;
        itemScroll.itemCount = game.player.items.Count;
        equipScroll.itemCount = GetEquipItemCount();

        // Each list eases back from overshoot only when it is not the one being dragged; the
        // equipment list is never dragged.
        shopScroll.Update(itemMenuDrag == ItemMenuDrag.ShopList);
        itemScroll.Update(itemMenuDrag == ItemMenuDrag.ItemList);
        equipScroll.Update(false);

        // Without a finger holding the pages, pageX shrinks by 15 percent per step (-480, -408,
        // -346.8 and so on) and snaps to 0 once it is below 1e-6 in magnitude.
        if(!pageCapture)
        {
            pageX *= 0.85f;
            if(Mathf.Abs(pageX) < 0.000001f)
            {
                pageX = 0f;
            }
        }
    }

    /// <summary>
    /// Buys the selected shop item only when gold covers its buy price; otherwise plays an alert.
    /// Does nothing after a clear.
    /// </summary>
    void DoubleTapShopItemList()
    {
        if(game.isGameClear) { return; }
        bool isBuy = false;
        if(shopScroll.itemSelectedIndex >= 0)
        {
            var item = game.shopItems[shopScroll.itemSelectedIndex];
            isBuy = game.player.gold >= item.buyGold;
        }
        if(isBuy)
        {
            BuyItem();
        }
        else
        {
            SoundManager.instance.PlaySe(Se.alert2);
        }
    }
    /// <summary>
    /// Use takes priority: an item whose kind is both usable and equippable is used. Otherwise
    /// equippable items toggle between equipped and not equipped.
    /// </summary>
    void DoubleTapItemList()
    {
        if(game.isGameClear) { return; }
        int itemIndex = itemScroll.itemSelectedIndex;
        if(itemIndex >= 0)
        {
            var item = game.player.items[itemIndex];
            if(item.kindInfo.enableUse)
            {
                UseItem();
            }
            else if(item.kindInfo.enableEquip)
            {
                if(!item.isEquip)
                {
                    EquipItem();
                }
                else
                {
                    EquipOutItem();
                }
            }
        }
    }

    /// <summary>
    /// Turns the equipment-row index into an inventory index by counting equipped items in order.
    /// With items [A equipped, B, C equipped], equipment row 1 resolves to inventory index 2. The
    /// selection is moved there, and the flag on that item decides between equip and unequip.
    /// </summary>
    void DoubleTapEquipList()
    {
        if(game.isGameClear) { return; }
        int itemIndex = equipScroll.itemSelectedIndex;
        if(itemIndex >= 0)
        {
            int equipIndex = 0;
            int i = 0;
            foreach(var item in game.player.items)
            {
                if(item.isEquip)
                {
                    if(itemIndex == equipIndex) { break; }
                    equipIndex++;
                }
                i++;
            }
            itemScroll.itemSelectedIndex = i;
            // アイテム一覧を再更新した場合 itemIndex が不適正になっている
            if(game.player.items[i].isEquip == false)
            {
                EquipItem();
            }
            else
            {
                EquipOutItem();
            }
        }
    }

    void Update()
    {
        // Only the current page's canvases stay active; the three game canvases share Page.Game,
        // and the tutorial prompts also need isTutorial.
        Canvas1.gameObject.SetActive(page == Page.Game);
        Canvas2.gameObject.SetActive(page == Page.Game);
        Canvas3.gameObject.SetActive(page == Page.Game);
        promptPanel.gameObject.SetActive(isTutorial && page == Page.Game);
        CanvasBoot.gameObject.SetActive(page == Page.Boot);
        CanvasTitle.gameObject.SetActive(page == Page.Title);
        CanvasSlotList.gameObject.SetActive(page == Page.SlotList);
        CanvasNameInput.gameObject.SetActive(page == Page.NameInput);
        CanvasOption.gameObject.SetActive(page == Page.Option);

        switch(page)
        {
            case Page.Boot:
                // Fades in over 30 frames, holds until frame 90, then fades out by frame 120. At
                // frame 105 the value is 1 * (1 - 15/30) = 0.5, so the black overlay is half
                // opaque.
                bootFade = Mathf.Clamp01(pageFrame / 30f) * Mathf.Clamp01(1f - (pageFrame - 30f * 3f) / 30f);
                imageBootFade.color = new Color(0f, 0f, 0f, 1f - bootFade);
                break;
            case Page.Title:
                break;
            case Page.NameInput:
                UpdateNameInput();
                break;
            case Page.Game:
                UpdateGame();
                break;
            case Page.SlotList:
                UpdateSlot();
                break;
            case Page.Option:
                UpdateOption();
                break;
        }
    }

    /// <summary>
    /// Draws the game HUD, view, prompts and menu layout. The totalFrame guard makes it run at most
    /// once per fixed step, so render frames with no FixedUpdate in between redraw nothing.
    /// </summary>
    void UpdateGame()
    {
        if(totalFrame == updateTotalFrame) { return; }
        updateTotalFrame = totalFrame;

        // In Unity the Android back button arrives as KeyCode.Escape, so this is the hardware back
        // action.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            OnPressBackButton();
        }

        textFps.text = "FPS:" + (1f/Time.deltaTime).ToString();
        textFps.text = string.Empty;

        // この値をTileManager内で描画時に変えると、半透明処理されるアイテムの重なりが増えて激重になるので控えること
        Color color = Color.Lerp(Color.white, new Color(0.21176471f, 0.21176471f, 0.21176471f), Mathf.Pow(game.logSlideY, 0.25f));

        DrawHeaderBar();
        DrawMinMap(color);

        // While the menu is open the camera stops rendering, and the main images keep showing the
        // last frame it drew.
        cameraView.enabled = !isMenuOpened;
        // The tile origin is offset so the view position lands at the centre (240, 240) of the
        // 480-unit view.
        tileManager.StartTile(new Vector2(240f, 240f) - (Vector2)game.viewPosition);
        game.Draw(drawContext, totalFrame);
        tileManager.EndTile();
        colorCorrectRamp.enabled = game.player.isPoisoned;
        rawImagesMain[0].rectTransform.localEulerAngles = new Vector3(0f, 0f, DrawContext.GetSwingAngle(totalFrame, game.hungryRate));
        float fade = game.sleepRate;
        // Awake: only the first image, in full colour and centred. Asleep: all four are shown at a
        // quarter of the colour and zero alpha, each at its own GetGuruGuru offset for this frame
        // and sleepRate.
        if(fade == 0f)
        {
            for(int i = 0; i < 4; i++)
            {
                rawImagesMain[i].enabled = i == 0;
            }
            rawImagesMain[0].color = color;
            rawImagesMain[0].rectTransform.anchoredPosition = new Vector3(0f, 0f, 0f);
        }
        else
        {
            for(int i = 0; i < 4; i++)
            {
                rawImagesMain[i].enabled = true;
                rawImagesMain[i].color = new Color(color.r * 0.25f, color.g * 0.25f, color.b * 0.25f, 0f);
                rawImagesMain[i].rectTransform.anchoredPosition = DrawContext.GetGuruGuru(totalFrame, fade, i);
            }
        }

        StringBuilder sbStatus1 = new StringBuilder();
        foreach(var text in game.player.StatusText)
        {
            sbStatus1.Append(' ');
            sbStatus1.Append(text);
        }
        textStatusBanner1.text = sbStatus1.ToString();

        // ステータスバナー
        StringBuilder sbStatus2 = new StringBuilder();
        if(game.player.tempApTurn > 0)
        {
            sbStatus2.Append(' ');
            sbStatus2.Append(StringResource.GetString("GameAp"));
            sbStatus2.Append("↑");
        }
        if(game.player.tempAcTurn > 0)
        {
            sbStatus2.Append(' ');
            sbStatus2.Append(StringResource.GetString("GameAc"));
            sbStatus2.Append("↑");
        }
        if(game.player.tempAgTurn > 0)
        {
            sbStatus2.Append(' ');
            sbStatus2.Append(StringResource.GetString("GameAg"));
            sbStatus2.Append("↑");
        }
        textStatusBanner2.text = sbStatus2.ToString();
        // The banner eases 10 percent of the remaining distance per frame: from 0 toward 1 it
        // reads 0.1, 0.19, 0.271 and so on.
        int visibleStatus = (sbStatus1.Length == 0 && sbStatus2.Length == 0) ? 0 : 1;
        statusBannerY = Mathf.Lerp(statusBannerY, visibleStatus, 0.1f);
        // Once the banner is nearly hidden its first line is blanked, so stale text does not
        // reappear as it slides back.
        if(statusBannerY < 0.01f)
        {
            textStatusBanner1.text = string.Empty;
        }
        statusBannerRoot.anchoredPosition = new Vector2(0f, (1f - statusBannerY) * 32f);
        textStatusBanner1.color = color;
        textStatusBanner2.color = color;
        Color c = statusBannerRoot.GetComponent<Image>().color;
        // The banner background alpha follows the dimming: full white gives 128/255, and the
        // darkest colour about 27/255.
        c.a = (color.r * 128) / 255f;
        statusBannerRoot.GetComponent<Image>().color = c;

        // The item and shop row containers move by the displayed, overshoot-compressed offsets.
        shopItemRoot.anchoredPosition = new Vector2(0f, shopScroll.ScrollY);
        itemRoot.anchoredPosition = new Vector2(0f, itemScroll.ScrollY);
        // The info panel exists only while infoY is above 0.01; its equipment block slides up from
        // 170 units below as infoY reaches 1.
        infoPanel.gameObject.SetActive(game.infoY > 0.01f);
        infoPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -620f);
        infoPanel.equipRoot.anchoredPosition = new Vector2(0f, -(1f - game.infoY) * 170f);
        UpdateInfoEquip();
        promptPanel.promptDragMove.gameObject.SetActive(!isMenuOpened && game.IsPrompt(MyGame.Prompt.DragMove));
        promptPanel.promptPageSlideL.gameObject.SetActive(isMenuOpened && game.IsPrompt(MyGame.Prompt.PageSlide));
        promptPanel.promptPageSlideR.gameObject.SetActive(isMenuOpened && game.IsPrompt(MyGame.Prompt.PageSlide));
        if(game.player.mapPosition == game.map.DownStairsPosition)
        {
            promptPanel.promptStairs.gameObject.SetActive(!isMenuOpened && game.IsPrompt(MyGame.Prompt.Stairs));
            // Converts the stairs tile to view units (64 per tile) relative to the view position,
            // then flips y for UI coordinates, so the prompt sits on the stairs.
            promptPanel.promptStairs.anchoredPosition = ((Vector2)((FVector2)(game.map.DownStairsPosition * 64) - game.viewPosition)).FlipY();
        }
        else
        {
            promptPanel.promptStairs.gameObject.SetActive(false);
        }
        // The exit prompt is shown only on the up stairs of floor 0.
        if(game.player.mapPosition == game.map.UpStairsPosition && game.floorLevel == 0)
        {
            promptPanel.promptExit.gameObject.SetActive(!isMenuOpened && game.IsPrompt(MyGame.Prompt.Exit));
            promptPanel.promptExit.anchoredPosition = ((Vector2)((FVector2)(game.map.UpStairsPosition * 64) - game.viewPosition)).FlipY();
        }
        else
        {
            promptPanel.promptExit.gameObject.SetActive(false);
        }
        promptPanel.promptShop.gameObject.SetActive(!isMenuOpened && game.player.mapPosition == game.map.ShopPosition && game.IsPrompt(MyGame.Prompt.Shop));
        promptPanel.promptShop.anchoredPosition = ((Vector2)((FVector2)(game.map.ShopPosition * 64) - game.viewPosition)).FlipY();
        promptPanel.promptMap.gameObject.SetActive(game.IsPrompt(MyGame.Prompt.Map));
        promptPanel.promptCamp.gameObject.SetActive(game.IsPrompt(MyGame.Prompt.Camp));
        promptPanel.promptInfo.gameObject.SetActive(game.IsPrompt(MyGame.Prompt.Info));

        if(isMenuOpened)
        {
            pageTitlesRoot.anchoredPosition = new Vector2((1f - game.logSlideY) * 480f, 0f);
            // While opening or closing, only the current page and its command bar are shown, slid
            // in from the right by (1 - logSlideY) * 480.
            if(game.gameMode == GameMode.ItemMenuOpen || game.gameMode == GameMode.ItemMenuClose)
            {
                for(int loop = 0;loop < pageList.Count;loop++)
                {
                    pageTransforms[(int)pageList[loop]].gameObject.SetActive(loop == pageIndex);
                    commandTransforms[(int)pageList[loop]].gameObject.SetActive(loop == pageIndex);
                    commandTransforms[(int)pageList[loop]].anchoredPosition = new Vector2(-50 + loop * 480, 80f * (1f - game.logSlideY));
                }
                pageTransforms[(int)pageList[pageIndex]].anchoredPosition = new Vector2((1f - game.logSlideY) * 480f, 0f);
            }
            else if(game.gameMode == GameMode.ItemMenu)
            {
                // Places each page at its circular distance from the current one, with distances
                // past half the ring made negative. With four pages and page 0 current, page 3
                // gets distance 3, which becomes -1 and sits at -480; page 2 stays at +960. With
                // three pages, page 2 becomes -1.
                int n = pageList.Count;
                for(int loop = 0;loop < n;loop++)
                {
                    int i = (loop - pageIndex + n) % n;
                    if(i > n / 2) { i -= n; }
                    var page = pageTransforms[(int)pageList[loop]];
                    page.anchoredPosition = new Vector2(-pageX + i * 480, 0f);
                    var command = commandTransforms[(int)pageList[loop]];
                    command.anchoredPosition = new Vector2(-50f - pageX + i * 480, 0f);
                    // Apart from the current page, only the neighbour on the side pageX is moving
                    // toward is activated; at pageX 0 no neighbour is shown.
                    bool isShow = loop == pageIndex;
                    if(pageX == 0f)
                    {
                    }
                    else if(pageX < 0f)
                    {
                        if(loop == (pageIndex - 1 + n) % n) { isShow = true; }
                    }
                    else
                    {
                        if(loop == (pageIndex + 1) % n) { isShow = true; }
                    }
                    page.gameObject.SetActive(isShow);
                    command.gameObject.SetActive(isShow);
                }
            }
            // Cursors sit in the same scrolled containers as the rows, so their y is just
            // -itemHeight times the selected index.
            if(shopScroll.itemSelectedIndex >= 0)
            {
                shopItemCursor.gameObject.SetActive(true);
                shopItemCursor.rectTransform.anchoredPosition = new Vector2(11, -shopScroll.itemHeight * shopScroll.itemSelectedIndex);
                shopItemCursor.color = cursorColor;
            }
            else
            {
                shopItemCursor.gameObject.SetActive(false);
            }
            // The bar height is the view height squared over the list height, and it moves in
            // proportion to the scroll. Twelve rows give a 648-unit list, a bar of 408 * 408 /
            // 648, about 256.9 units, and a position of -scrollY * 408 / 648. The bar is hidden
            // when the list fits in the view.
            float shopItemListHeight = shopScroll.itemHeight * game.shopItems.Count;
            float shopRy = -shopScroll.ScrollY;
            menuPanel.imageScrollBarShop.enabled = shopItemListHeight > shopScroll.scrollViewHeight;
            menuPanel.imageScrollBarShop.rectTransform.anchoredPosition = new Vector2(scrollBarX, shopRy * shopScroll.scrollViewHeight / shopItemListHeight);
            menuPanel.imageScrollBarShop.rectTransform.sizeDelta = new Vector2(scrollBarWidth, shopScroll.scrollViewHeight * shopScroll.scrollViewHeight / shopItemListHeight);

            if(itemScroll.itemSelectedIndex >= 0)
            {
                itemCursor.gameObject.SetActive(true);
                itemCursor.rectTransform.anchoredPosition = new Vector2(11, -itemScroll.itemHeight * itemScroll.itemSelectedIndex);
                itemCursor.color = cursorColor;
            }
            else
            {
                itemCursor.gameObject.SetActive(false);
            }
            float itemListHeight = itemScroll.itemHeight * game.player.items.Count;
            float ry = -itemScroll.ScrollY;
            menuPanel.imageScrollBarItem.enabled = itemListHeight > itemScroll.scrollViewHeight;
            menuPanel.imageScrollBarItem.rectTransform.anchoredPosition = new Vector2(scrollBarX, ry * itemScroll.scrollViewHeight / itemListHeight);
            menuPanel.imageScrollBarItem.rectTransform.sizeDelta = new Vector2(scrollBarWidth, itemScroll.scrollViewHeight * itemScroll.scrollViewHeight / itemListHeight);

            if(equipScroll.itemSelectedIndex >= 0)
            {
                equipCursor.gameObject.SetActive(true);
                equipCursor.rectTransform.anchoredPosition = new Vector2(11, -equipScroll.itemHeight * equipScroll.itemSelectedIndex);
                equipCursor.color = cursorColor;
            }
            else
            {
                equipCursor.gameObject.SetActive(false);
            }

            // Button states are recomputed every frame while the menu is shown, so they follow
            // gold and selection changes without explicit calls.
            UpdateItemButtonEnable();
            UpdateEquipButtonEnable();
            UpdateShopItemButtonEnable();
            UpdateShopItemGold();

            menuPanel.textTitles[(int)PageType.Shop].enabled = game.isShop;

            // Page titles are laid out left to right starting with the current page, each 16 units
            // after the previous title's width, all shifted by -pageX so they slide with the
            // pages.
            float nameX = 19f - pageX;
            for(int loop = 0; loop < pageList.Count; loop++)
            {
                int i = (pageIndex + loop) % pageList.Count;
                var page = pageList[i];
                var pageText = menuPanel.textTitles[(int)page];
                pageText.color = (i == pageIndex) ? Color.white : new Color(0.2588235f, 0.2588235f, 0.2588235f);
                pageText.rectTransform.anchoredPosition = new Vector2(nameX, 0f);
                nameX += pageText.rectTransform.sizeDelta.x + 16f;
            }
        }
        // The menu button works only for a living, awake player in normal play or any menu mode.
        buttonMenu.interactable = !game.player.isDead && game.player.isSleep == false && (game.gameMode == GameMode.Normal || game.gameMode == GameMode.ItemMenu || game.gameMode == GameMode.ItemMenuOpen || game.gameMode == GameMode.ItemMenuClose);
    }

    /// <summary>
    /// Counts the closing animation as open, so drawing and cursors continue until the close
    /// finishes.
    /// </summary>
    bool isMenuOpened { get { return game.gameMode == GameMode.ItemMenu || game.gameMode == GameMode.ItemMenuOpen || game.gameMode == GameMode.ItemMenuClose; } }
    /// <summary>
    /// Excludes closing, for input routing and the back action: a closing menu already hands input
    /// back to the map.
    /// </summary>
    bool isMenuOpenAndOpening { get { return game.gameMode == GameMode.ItemMenu || game.gameMode == GameMode.ItemMenuOpen; } }

    /// <summary>
    /// Refreshes only the selected row's name and price, which is enough after a stack shrinks
    /// without the list changing length. It needs a valid selection.
    /// </summary>
    void UpdateSelectedItemText()
    {
        var info = CreateItemInfo(game.player.items[itemScroll.itemSelectedIndex], true);
        var row = itemRows[itemScroll.itemSelectedIndex];
        row.textName.text = info.Text;
        row.textInfo.text = info.SubText;
    }

    private void SetLanguageTitle()
    {
        buttonGame.text = StringResource.GetString("Game");
        buttonOptions.text = StringResource.GetString("Options");
        buttonWebsite.text = StringResource.GetString("Website");
    }

    /// <summary>
    /// Opens the fixed web address through Application.OpenURL.
    /// </summary>
    public void OnClickHomePage()
    {
        Application.OpenURL("http://www.studio.example/game/");
    }

    /// <summary>
    /// Refreshes every slot row and the page's captions before switching, so the list matches the
    /// current saves and language.
    /// </summary>
    public void OnClickGame()
    {
        UpdateAllSlots();
        SetLanguageSlotList();
        ChangePage(Page.SlotList);
    }

    public void OnClickOption()
    {
        ChangePage(Page.Option);
    }

    /// <summary>
    /// Deletes every PlayerPrefs key, including saves, language, tutorial, clear count and slot
    /// selection. The in-memory slot list and settings are not reloaded here.
    /// </summary>
    public void OnClickDebugReset()
    {
        PlayerPrefs.DeleteAll();
        ChangePage(Page.Title);
    }

    private void SetLanguageNameInput()
    {
        textTitleNameInput.text = StringResource.GetString("NameInputPageTitle");
        textInfoNameInput.text = StringResource.GetString("NameInputPageText");
        textNameNameInput.text = StringResource.GetString("NameInputPageCaption");
        textNoticeNameInput.text = StringResource.GetString("NameInputPageNotice");
        buttonRandom.text = StringResource.GetString("NameInputPageRandom");
        textColorNameInput.text = StringResource.GetString("Color");
        buttonStartNameInput.text = StringResource.GetString("Start");
        buttonCancelNameInput.text = StringResource.GetString("Back");
    }

    /// <summary>
    /// Index into Info.accentColors chosen on the name page; it starts at 0 and is passed to the
    /// new game in OnClickStart.
    /// </summary>
    int selectedColorIndex;

    public void OnClickColorButton(int index)
    {
        selectedColorIndex = index;
    }

    /// <summary>
    /// Runs each frame on the name page. Names over 15 characters turn red. Start is enabled for
    /// any non-empty name, but OnClickStart rejects more than 15. The colour cursor uses the same
    /// 7-column mapping as the buttons: index 9 sits at (120, -60).
    /// </summary>
    private void UpdateNameInput()
    {
        textInputNameCount.text = inputFieldName.text.Length.ToString();
        textInputNameCount.color = inputFieldName.text.Length <= 15 ? Color.white : Color.red;
        inputFieldName.textComponent.color = inputFieldName.text.Length <= 15 ? Color.black : Color.red;
        buttonStartNameInput.isEnable = inputFieldName.text.Length > 0;
        colorCursor.anchoredPosition = new Vector2((selectedColorIndex % 7) * 60, -(selectedColorIndex / 7) * 60);
        imageNamePrefix.color = Info.accentColors[selectedColorIndex];
        imageColorPrefix.color = Info.accentColors[selectedColorIndex];
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            ChangePage(Page.SlotList);
        }
    }

    private void SetLanguageSlotList()
    {
        textTitleSlot.text = StringResource.GetString("SlotListTitle");
        buttonCancelSlot.text = StringResource.GetString("Back");
        buttonStartSlot.text = StringResource.GetString("Start");
        buttonCreateSlot.text = StringResource.GetString("Create");
        buttonEraseDialog.text = StringResource.GetString("Erase");
        buttonCancelDialog.text = StringResource.GetString("Back");
    }

    /// <summary>
    /// The slot list scrolls a 545-unit band starting at y 150, with rows 100 tall. Ten slots make
    /// 1000 units, so the maximum scroll is 455. The selection is restored from PlayerPrefs, with
    /// -1 when none was saved, and each row is built from games[i].
    /// </summary>
    void CreateSlots()
    {
        slotScroll = new VerticalScrollPanel(150, 545, 100);
        slotScroll.itemSelectedIndex = PlayerPrefs.GetInt("slotIndex", -1);
        for(int i = 0; i < slotCount; i++)
        {
            var row = slotRowPrefab.InstantiateGetComponent<SlotRow>(slotRowRoot);
            row.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -i * 100);
            row.manager = this;
            row.index = i;
            row.Set(games[i]);
            slotRows.Add(row);
        }
    }

    List<SlotRow> slotRows = new List<SlotRow>();

    /// <summary>
    /// Adds one entry per slot, in slot order, so games[i] belongs to slot i; empty or unreadable
    /// slots hold null.
    /// </summary>
    private void LoadGameS()
    {
        for(int i = 0; i < slotCount; i++)
        {
            games.Add(LoadGameS(i));
        }
    }

    /// <summary>
    /// The key is the slot number padded to two digits: slot 3 reads "game03". A missing or empty
    /// string gives null, and a deserialization error is swallowed and also gives null, so the slot
    /// appears empty.
    /// </summary>
    private MyGameS LoadGameS(int slotIndex)
    {
        string name = string.Format("game{0:D2}", slotIndex);
        string s = PlayerPrefs.GetString(name, string.Empty);
        if(s == string.Empty) { return null; }
        try
        {
            return MyGame.Deserialize(s);
        }
        catch(Exception)
        {
        }
        return null;
    }

    List<MyGameS> games = new List<MyGameS>();
    /// <summary>
    /// Number of save slots; CreateSlots, LoadGameS and UpdateAllSlots all assume games and
    /// slotRows hold exactly this many entries.
    /// </summary>
    int slotCount = 10;

    /// <summary>
    /// The selected row of the slot list doubles as the active save slot; -1 means no slot is
    /// chosen.
    /// </summary>
    private int slotIndex
    {
        get
        {
            return slotScroll.itemSelectedIndex;
        }
    }

    /// <summary>
    /// PlayerPrefs key of the selected slot. The game is given this name, and erasing clears this
    /// key.
    /// </summary>
    private string gameName
    {
        get
        {
            return string.Format("game{0:D2}", slotIndex);
        }
    }

    /// <summary>
    /// Handles slot-list touches the same way as the item lists, but every drag scrolls, because
    /// this page has no sideways paging. The selection is written to PlayerPrefs each step.
    /// </summary>
    void FixedUpdateSlot()
    {
        while(slotInputPanel.touchEventQueue.Count > 0)
        {
            TouchEvent touch = slotInputPanel.touchEventQueue.Dequeue();
            switch(touch.type)
            {
                case TouchEventType.Press:
                    {
                        slotListDrag = SlotListDrag.Idle;
                        slotScroll.Stop();
                        // Marks that the press landed on the row already selected, so UpdateSlot
                        // can lighten the cursor as feedback.
                        isPressSlotList = slotScroll.itemSelectedIndex == slotScroll.GetItemIndex(touch.position.y);
                    }
                    break;

                case TouchEventType.FreeDrag:
                    {
                        if(slotListDrag == SlotListDrag.Idle)
                        {
                            slotListDrag = SlotListDrag.SlotList;
                        }

                        if(slotListDrag == SlotListDrag.SlotList)
                        {
                            slotScroll.Drag(touch.delta.y);
                        }
                    } break;

                case TouchEventType.DragComplete:
                    {
                        if(slotListDrag == SlotListDrag.SlotList)
                        {
                            slotScroll.Flick(touch.delta.y);
                        }
                        slotListDrag = SlotListDrag.Idle;
                        isPressSlotList = false;
                    } break;

                case TouchEventType.Release:
                    {
                        slotScroll.itemSelectedIndex = slotScroll.GetItemIndex(touch.position.y);
                        isPressSlotList = false;
                    } break;

                // Holding on a slot that contains a save opens the erase dialog and disables
                // dragging for the rest of that gesture.
                case TouchEventType.Hold:
                    {
                        slotScroll.itemSelectedIndex = slotScroll.GetItemIndex(touch.position.y);
                        if(slotIndex >= 0 && games[slotIndex] != null)
                        {
                            OpenConfirmDialog();
                            slotListDrag = SlotListDrag.Disable;
                        }
                        isPressSlotList = false;
                    } break;

                case TouchEventType.Tap:
                    break;

                case TouchEventType.DoubleTap:
                    {
                        if(slotScroll.itemSelectedIndex >= 0)
                        {
                            DoubleTapSlotList();
                        }
                    } break;
            }
        }

        slotScroll.itemCount = slotCount;
        slotScroll.Update(slotListDrag == SlotListDrag.SlotList);
        PlayerPrefs.SetInt("slotIndex", slotIndex);
    }

    SlotListDrag slotListDrag;
    bool isPressSlotList;

    /// <summary>
    /// Double-tapping continues a saved slot, or goes to name input for an empty one.
    /// </summary>
    void DoubleTapSlotList()
    {
        if(slotIndex >= 0)
        {
            if(games[slotIndex] != null)
            {
                StartContinueGame();
            }
            else
            {
                ChangePage(Page.NameInput);
            }
        }
    }

    /// <summary>
    /// Expects a filled slot; UpdateSlot enables the Start button only in that case.
    /// </summary>
    public void OnClickStartOnSlotList()
    {
        StartContinueGame();
    }

    public void OnClickCreateOnSlotList()
    {
        ChangePage(Page.NameInput);
    }

    public void OnClickEraseOnSlotList()
    {
        if(slotIndex >= 0)
        {
            OpenConfirmDialog();
        }
    }

    public void OnClickCancelOnSlotList()
    {
        ChangePage(Page.Title);
    }

    /// <summary>
    /// Shows the slot number counted from 1, so slot index 0 is reported as 1.
    /// </summary>
    void OpenConfirmDialog()
    {
        confirmText.text = string.Format(StringResource.GetString("SlotListConfirm"), slotIndex + 1);
        confirmDialog.gameObject.SetActive(true);
    }

    void CloseConfirmDialog()
    {
        confirmDialog.gameObject.SetActive(false);
    }

    /// <summary>
    /// Writes an empty string rather than deleting the key; LoadGameS treats it as empty, and the
    /// row is refreshed to show it.
    /// </summary>
    public void OnClickEraseOnConfirmDialog()
    {
        PlayerPrefs.SetString(gameName, string.Empty);
        PlayerPrefs.Save();
        UpdateCurrentSlot();
        CloseConfirmDialog();
    }

    public void OnClickCancelOnConfirmDialog()
    {
        CloseConfirmDialog();
    }

    /// <summary>
    /// Rereads the selected slot's PlayerPrefs entry and refreshes its row; it needs slotIndex to
    /// be 0 or more.
    /// </summary>
    void UpdateCurrentSlot()
    {
        games[slotIndex] = LoadGameS(slotIndex);
        slotRows[slotIndex].Set(games[slotIndex]);
    }

    void UpdateAllSlots()
    {
        for(int i = 0; i < slotCount; i++)
        {
            slotRows[i].Set(games[i]);
        }
    }

    /// <summary>
    /// Positions the rows and cursor, and draws the scroll bar the same way as the item list: 1000
    /// units of rows in a 545 view give a bar of 545 * 545 / 1000, about 297 units. Start shows for
    /// a filled slot and Create for an empty one.
    /// </summary>
    void UpdateSlot()
    {
        slotRowRoot.anchoredPosition = new Vector2(0f, slotScroll.ScrollY);
        if(slotScroll.itemSelectedIndex >= 0)
        {
            slotCursor.gameObject.SetActive(true);
            slotCursor.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -slotScroll.itemHeight * slotScroll.itemSelectedIndex);
            slotCursor.color = !isPressSlotList ? slotCursorColor : Color.Lerp(slotCursorColor, Color.white, 0.1f);
        }
        else
        {
            slotCursor.gameObject.SetActive(false);
        }

        float slotListHeight = slotScroll.itemHeight * slotCount;
        float ry = -slotScroll.ScrollY;
        imageScrollBarSlot.enabled = slotListHeight > slotScroll.scrollViewHeight;
        imageScrollBarSlot.rectTransform.anchoredPosition = new Vector2(scrollBarX, ry * slotScroll.scrollViewHeight / slotListHeight);
        imageScrollBarSlot.rectTransform.sizeDelta = new Vector2(scrollBarWidth, slotScroll.scrollViewHeight * slotScroll.scrollViewHeight / slotListHeight);

        buttonCancelSlot.isEnable = true;
        bool isStart = slotScroll.itemSelectedIndex >= 0 && games[slotScroll.itemSelectedIndex] != null;
        bool isCreate = slotScroll.itemSelectedIndex >= 0 && games[slotScroll.itemSelectedIndex] == null;
        buttonStartSlot.isEnable = isStart;
        buttonStartSlot.isVisible = isCreate == false;
        buttonCreateSlot.isVisible = isCreate;

        if(Input.GetKeyDown(KeyCode.Escape))
        {
            ChangePage(Page.Title);
        }
    }

    private void SetLanguageOptions()
    {
        textTitleOptions.text = StringResource.GetString("OptionsTitle");
        buttonCancelOptions.text = StringResource.GetString("Back");
    }

    /// <summary>
    /// Sets captions and toggle states every frame, so a language switch shows at once on this
    /// page.
    /// </summary>
    private void UpdateOption()
    {
        SetLanguageOptions();
        buttonJapanese.isSelect = StringResource.isJapanese;
        buttonEnglish.isSelect = StringResource.isEnglish;
        textTutorial.text = StringResource.GetString("Tutorial");
        buttonTutorialOn.isSelect = isTutorial;
        buttonTutorialOff.isSelect = !isTutorial;
        buttonTutorialOn.text = StringResource.GetString("OptionOn");
        buttonTutorialOff.text = StringResource.GetString("OptionOff");
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            ChangePage(Page.Title);
        }
    }

    /// <summary>
    /// Defaults to "JP" when no language has been saved.
    /// </summary>
    private static void LoadLanguage()
    {
        StringResource.currentLanguage = PlayerPrefs.GetString("language", "JP");
    }

    private static void SaveLanguage()
    {
        PlayerPrefs.SetString("language", StringResource.currentLanguage);
        PlayerPrefs.Save();
    }

    public void OnClickJapaneseOnOption()
    {
        StringResource.currentLanguage = "JP";
        SaveLanguage();
    }

    public void OnClickEnglishOnOption()
    {
        StringResource.currentLanguage = "US";
        SaveLanguage();
    }

    /// <summary>
    /// The tutorial defaults to on when the key is missing.
    /// </summary>
    private static void LoadTutorial()
    {
        isTutorial = PlayerPrefs.GetInt("tutorial", 1) != 0;
    }

    private static void SaveTutorial()
    {
        PlayerPrefs.SetInt("tutorial", isTutorial ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void OnClickTutorialOnOption()
    {
        isTutorial = true;
        SaveTutorial();
    }

    public void OnClickTutorialOffOption()
    {
        isTutorial = false;
        SaveTutorial();
    }

    public void OnClickCancelOnOption()
    {
        ChangePage(Page.Title);
    }

    public void OnClickRandom()
    {
        inputFieldName.text = CreateName.GetRandomName();
    }

    public void OnClickCancel()
    {
        ChangePage(Page.SlotList);
    }

    /// <summary>
    /// Rejects an empty name or one longer than 15 characters. Otherwise it prepares the page,
    /// resets the menu and log, and creates a new game under the selected slot's key with the typed
    /// name and chosen colour. It then runs one fixed step at once.
    /// </summary>
    public void OnClickStart()
    {
        if(inputFieldName.text == string.Empty || inputFieldName.text.Length > 15)
        {
            return;
        }
        InitPageGame();
        ResetGame();
        game = new MyGame();
        game.Initialize(gameName, inputFieldName.text, Info.accentColors[selectedColorIndex]);
        ChangePage(Page.Game);
        FixedUpdateGame();
    }

    /// <summary>
    /// Steps to the next MiniMap value and wraps before MiniMap.Count, so the last mode goes back
    /// to the first.
    /// </summary>
    public void OnClickMap()
    {
        game.SetEndPrompt(MyGame.Prompt.Map);
        game.miniMap = (MiniMap)(((int)game.miniMap + 1) % (int)MiniMap.Count);
        SoundManager.instance.PlaySe(Se.micro7);
    }

    /// <summary>
    /// Runs in the fixed step. It closes an open or opening menu, and opens it in normal play or
    /// during a close that heads back to Normal, but only for a living, awake player.
    /// </summary>
    public void OnClickMenu()
    {
        touchCommands.Enqueue(() =>
        {
            game.SetEndPrompt(MyGame.Prompt.Camp);
            if(game.gameMode == GameMode.ItemMenu || game.gameMode == GameMode.ItemMenuOpen)
            {
                game.gameMode = GameMode.Normal;
                CloseItemMenu();
            }
            else if(game.gameMode == GameMode.Normal || (game.gameMode == GameMode.ItemMenuClose && game.nextGameMode == GameMode.Normal))
            {
                if(!game.player.isDead && !game.player.isSleep)
                {
                    OpenItemMenu();
                    game.player.moveDelta += game.player.localPosition;
                    game.player.localPosition = Vector2.zero;
                }
            }
        });
    }

    public void OnClickInfo()
    {
    }

    /// <summary>
    /// While the info button is held the info window shows equipment, except after a clear;
    /// releasing it returns to the log.
    /// </summary>
    public void OnPressInfo()
    {
        touchCommands.Enqueue(() =>
        {
            game.SetEndPrompt(MyGame.Prompt.Info);
            if(!game.isGameClear)
            {
                game.infoWindow = InfoWindow.Equip;
            }
        });
    }

    public void OnReleaseInfo()
    {
        touchCommands.Enqueue(() =>
        {
            game.infoWindow = InfoWindow.Log;
        });
    }

    /// <summary>
    /// Queued like the other buttons, so the back action runs in the fixed step.
    /// </summary>
    public void OnClickReset()
    {
        touchCommands.Enqueue(() =>
        {
            OnPressBackButton();
        });
    }

    int clearCount = 0;

    Page page;
    int pageFrame;

    // Menu.
    enum PageType
    {
        /// <summary>
        /// Values index menuPanel.textTitles, pageTransforms and commandTransforms, so their order
        /// must match those arrays.
        /// </summary>
        Shop,
        Item,
        Equip,
        Status
    }

    /// <summary>
    /// Back closes an open or opening menu; in every other mode, including a menu that is closing,
    /// it saves and leaves to the slot list.
    /// </summary>
    void OnPressBackButton()
    {
        if(game.gameMode == GameMode.ItemMenu || game.gameMode == GameMode.ItemMenuOpen)
        {
            game.gameMode = GameMode.Normal;
            CloseItemMenu();
        }
        else
        {
            ExitGame();
        }
    }

    // ゲームから戻る
    void ExitGame()
    {
        // A pending close request is dropped; ResetGame hides the menu root again when a game next
        // starts.
        game.isCloseMenu = false;
        // A menu left open is closed before saving so the save does not hold a menu mode; one that
        // is closing keeps its mode, which Deploy turns into the action it closed for.
        if(isMenuOpenAndOpening) { game.gameMode = GameMode.Normal; }
        game.Save();
        // Rereads this slot's PlayerPrefs entry after the save, so its row shows the current state
        // when the list appears.
        UpdateCurrentSlot();
        ChangePage(Page.SlotList);
    }

    public void OnClickShopTab()
    {
        ChangePageIndex(PageType.Shop);
    }

    public void OnClickItemTab()
    {
        ChangePageIndex(PageType.Item);
    }

    public void OnClickEquipTab()
    {
        ChangePageIndex(PageType.Equip);
    }

    public void OnClickStatusTab()
    {
        ChangePageIndex(PageType.Status);
    }

    /// <summary>
    /// Turns a tab click into a slide by setting pageX to the page distance. With four pages, going
    /// from index 3 to 0 gives -3, wrapped to 1, so pageX drops by 480 and the new page slides in
    /// from the right. A difference of 3 (first to last of four) matches no branch and switches
    /// without a slide.
    /// </summary>
    private void ChangePageIndex(PageType pageType)
    {
        int index = pageList.IndexOf(pageType);
        int dif = index - pageIndex;
        if(dif < -1) { dif += pageList.Count; }
        if(dif == -1)
        {
            pageX += 480f;
        }
        else if(dif == 0)
        {
        }
        else if(dif == 1)
        {
            pageX -= 480f;
        }
        else if(dif == 2)
        {
            pageX -= 480f * 2f;
        }
        pageIndex = index;
    }

    public void OnClickThrow()
    {
        touchCommands.Enqueue(() =>
        {
            ThrowItem();
        });
    }

    /// <summary>
    /// An equipped cursed item (negative revision) cannot be thrown. Otherwise the item is
    /// identified and thrown. A Throw-kind stack loses one; any other item leaves the inventory.
    /// The menu then closes.
    /// </summary>
    void ThrowItem()
    {
        int itemIndex = itemScroll.itemSelectedIndex;
        if(itemIndex >= 0)
        {
            Item item = game.player.items[itemIndex];
            if(item.isEquip && item.revision < 0)
            {
                game.AddLog(StringResource.GetString("GameNotUnEquipCursed"));
                return;
            }
            item.isIdentified = true;
            game.AddLog(string.Format(StringResource.GetString("GameThrow"), item.Name));
            item.Throw(true);
            if(item.itemKind == ItemKind.Throw)
            {
                if(item.count > 1)
                {
                    item.count--;
                }
                else
                {
                    game.player.items.RemoveAt(itemIndex);
                }
            }
            else
            {
                game.player.items.RemoveAt(itemIndex);
            }
            CloseItemMenu();
        }
    }

    public void OnClickBuy()
    {
        touchCommands.Enqueue(() =>
        {
            BuyItem();
        });
    }

    /// <summary>
    /// Food does not take an inventory slot, so only other kinds are refused when the inventory is
    /// full. The price is paid through GetGold with a negative amount. Food is added to the food
    /// stock; anything else becomes a fresh Item, stamped with the current turn. A stocked entry
    /// loses one unit and is removed at 0; entries with stock 0 are never counted down.
    /// </summary>
    void BuyItem()
    {
        int itemIndex = shopScroll.itemSelectedIndex;
        if(itemIndex >= 0)
        {
            Item item = game.shopItems[itemIndex];
            if(item.itemKind != ItemKind.Food && game.player.items.Count == MyGame.maxItemCount)
            {
                game.AddLog(StringResource.GetString("GameMaxItem"));
                return;
            }
            int buyGold = item.buyGold;
            game.player.GetGold(-buyGold, false);
            game.AddLog(string.Format(StringResource.GetString("GameBuy"), item.Name, buyGold.ToString()));
            if(item.itemKind == ItemKind.Food)
            {
                game.player.GetFood(item.count, false);
            }
            else
            {
                // コピーして渡す
                var newItem = new Item(item.id, item.count, item.revision);
                newItem.getTurn = game.turnCount;
                game.player.items.Add(newItem);
                UpdateItemMenu(false);
            }
            if(item.stockCount > 0)
            {
                if(--item.stockCount == 0)
                {
                    game.shopItems.RemoveAt(itemIndex);
                }
                UpdateShopItem();
                if(game.shopItems.Count > 0 && itemIndex > 0)
                {
                    ScrollIntoViewShopItemList(itemIndex - 1);
                }
            }
        }
    }

    public void OnClickUse()
    {
        touchCommands.Enqueue(() =>
        {
            UseItem();
        });
    }

    /// <summary>
    /// Arrows cannot be used without a bow.
    /// </summary>
    void UseItem()
    {
        int itemIndex = itemScroll.itemSelectedIndex;
        if(itemIndex >= 0)
        {
            Item item = game.player.items[itemIndex];
            if(item.itemKind == ItemKind.Arrow && game.player.equipBow == null)
            {
                game.AddLog(StringResource.GetString("GameNotEquipBow"));
                return;
            }
            // When Use returns true, the menu closes, so the list is not redrawn here. One item is
            // consumed from the stack, or the whole entry is removed; the turn that Use may end can
            // already have taken other entries, so it is removed by itself, not by its index.
            bool isClose = item.Use();
            if(item.count > 1)
            {
                item.count--;
                if(!isClose) { UpdateSelectedItemText(); }
            }
            else
            {
                game.player.items.Remove(item);
                if(!isClose) { UpdateItemMenu(false); }
            }
            if(isClose)
            {
                CloseItemMenu();
            }
            else if(game.player.items.Count > 0 && itemIndex > 0)
            {
                ScrollIntoViewItemList(itemIndex - 1);
            }
        }
    }

    /// <summary>
    /// Sells the whole selected entry whatever its count, refreshes the equipment rows if it was
    /// equipped, and keeps the selection on the same row, or moves it up when the last row went.
    /// With five items, selling row 4 leaves four and selects row 3.
    /// </summary>
    public void OnClickSell()
    {
        touchCommands.Enqueue(() =>
        {
            int itemIndex = itemScroll.itemSelectedIndex;
            if(itemIndex >= 0)
            {
                Item item = game.player.items[itemIndex];
                int sellGold = item.sellGold;
                game.player.GetGold(sellGold, false);
                game.AddLog(string.Format(StringResource.GetString("GameSell"), item.Name, sellGold.ToString()));
                game.player.items.RemoveAt(itemIndex);
                UpdateItemMenu(item.isEquip);
                if(game.player.items.Count > 0 && itemIndex > 0)
                {
                    ScrollIntoViewItemList(itemIndex - 1);
                }
                if(game.player.items.Count > 0)
                {
                    if(game.player.items.Count == itemIndex)
                    {
                        itemIndex--;
                    }
                    itemScroll.itemSelectedIndex = itemIndex;
                }
            }
        });
    }

    /// <summary>
    /// Like selling but with no gold, and an equipped cursed item cannot be dropped.
    /// </summary>
    public void OnClickDrop()
    {
        touchCommands.Enqueue(() =>
        {
            int itemIndex = itemScroll.itemSelectedIndex;
            if(itemIndex >= 0)
            {
                Item item = game.player.items[itemIndex];
                if(item.isEquip && item.revision < 0)
                {
                    game.AddLog(StringResource.GetString("GameNotUnEquipCursed"));
                    return;
                }
                game.AddLog(string.Format(StringResource.GetString("GameDumpItem"), item.Name));
                game.player.items.RemoveAt(itemIndex);
                UpdateItemMenu(item.isEquip);
                if(game.player.items.Count > 0 && itemIndex > 0)
                {
                    ScrollIntoViewItemList(itemIndex - 1);
                }
                if(game.player.items.Count > 0)
                {
                    if(game.player.items.Count == itemIndex)
                    {
                        itemIndex--;
                    }
                    itemScroll.itemSelectedIndex = itemIndex;
                }
            }
        });
    }

    public void OnClickEquip()
    {
        touchCommands.Enqueue(() =>
        {
            EquipItem();
        });
    }

    /// <summary>
    /// Weapons and bows share one slot, and rings have two. When the slot is full, the first
    /// equipped item that is not cursed is unequipped; if all are cursed, equipping is refused.
    /// With two rings, the first cursed, the second is removed. Equipping identifies the item, and
    /// the selection is restored after the lists rebuild.
    /// </summary>
    void EquipItem()
    {
        int itemIndex = itemScroll.itemSelectedIndex;
        if(itemIndex >= 0)
        {
            Item item = game.player.items[itemIndex];
            var equips = game.player.getEquip(item.itemKind);
            if(item.itemKind == ItemKind.Weapon)
            {
                equips.AddRange(game.player.getEquip(ItemKind.Bow));
            }
            if(item.itemKind == ItemKind.Bow)
            {
                equips.AddRange(game.player.getEquip(ItemKind.Weapon));
            }
            int count = item.itemKind == ItemKind.Ring ? 2 : 1;
            if(equips.Count == count)
            {
                bool isUnEquip = false;
                for(int i = 0; i < equips.Count; i++)
                {
                    if(equips[i].revision < 0) { continue; }
                    equips[i].isEquip = false;
                    isUnEquip = true;
                    break;
                }
                if(!isUnEquip)
                {
                    game.AddLog(StringResource.GetString("GameNotChangeCursed"));
                    SoundManager.instance.PlaySe(Se.alert2);
                    return;
                }
            }
            item.isEquip = true;
            item.isIdentified = true;
            UpdateItemMenu(true);
            itemScroll.itemSelectedIndex = itemIndex;
            game.AddLog(string.Format(StringResource.GetString("GameEquipped"), item.Name));
            SoundManager.instance.PlaySe(Se.bubble_fast_open);
        }
    }

    public void OnClickItemEquipOut()
    {
        touchCommands.Enqueue(() =>
        {
            EquipOutItem();
        });
    }

    /// <summary>
    /// Finds the selected equipment row's inventory index by counting equipped items, as
    /// DoubleTapEquipList does, then unequips that item.
    /// </summary>
    public void OnClickEquipEquipOut()
    {
        touchCommands.Enqueue(() =>
        {
            int equipIndex = 0;
            int itemIndex = 0;
            foreach(var item in game.player.items)
            {
                if(item.isEquip)
                {
                    if(equipScroll.itemSelectedIndex == equipIndex) { break; }
                    equipIndex++;
                }
                itemIndex++;
            }
            itemScroll.itemSelectedIndex = itemIndex;
            EquipOutItem();
        });
    }

    /// <summary>
    /// A cursed item (negative revision) stays on. Items flagged EquipFall have their revision
    /// lowered on removal, which can take the item out of the inventory, so the index is clamped:
    /// removing one of four items at row 3 leaves row 2.
    /// </summary>
    void EquipOutItem()
    {
        int itemIndex = itemScroll.itemSelectedIndex;
        if(itemIndex >= 0)
        {
            Item item = game.player.items[itemIndex];
            if(item.revision < 0)
            {
                game.AddLog(StringResource.GetString("GameNotUnEquipCursed"));
                SoundManager.instance.PlaySe(Se.alert2);
                return;
            }
            game.AddLog(string.Format(StringResource.GetString("GameUnEquipped"), item.Name));
            SoundManager.instance.PlaySe(Se.bubble_fast_close);
            item.isEquip = false;
            if(item.isFlag(ItemFlag.EquipFall))
            {
                Item.FallDownRevision(item);
                itemIndex = Mathf.Min(itemIndex, game.player.items.Count - 1);
            }
            UpdateItemMenu(true);
            itemScroll.itemSelectedIndex = itemIndex;
        }
    }

    /// <summary>
    /// Success chance is MyGame.identifyRatio plus 0.05 per point of absRevision, so absRevision 2
    /// adds 0.10. On failure the first equipped "oJudge" ring has its revision lowered. If the
    /// inventory count did not change the selection is kept; otherwise the lists were already
    /// clamped by UpdateItemMenu.
    /// </summary>
    public void OnClickIdentify()
    {
        touchCommands.Enqueue(() =>
        {
            int itemIndex = itemScroll.itemSelectedIndex;
            if(itemIndex >= 0)
            {
                Item item = game.player.items[itemIndex];
                int count = game.player.items.Count;
                if(game.random.NextDouble() < MyGame.identifyRatio + item.absRevision * 0.05)
                {
                    game.AddLog(StringResource.GetString("GameIdentifySuccess"));
                    item.isIdentified = true;
                    UpdateItemMenu(false);
                }
                else
                {
                    game.AddLog(StringResource.GetString("GameIdentifyFailure"));
                    foreach(var ring in game.player.equipRing)
                    {
                        if(ring.id == "oJudge")
                        {
                            Item.FallDownRevision(ring);
                            break;
                        }
                    }
                    UpdateItemMenu(true);
                }
                if(count == game.player.items.Count)
                {
                    itemScroll.itemSelectedIndex = itemIndex;
                }
                else if(game.player.items.Count > 0 && itemIndex > 0)
                {
                    ScrollIntoViewItemList(itemIndex - 1);
                }
            }
        });
    }

    /// <summary>
    /// Charges the shop identify price and identifies the selected item; the button is enabled only
    /// when gold reaches that price.
    /// </summary>
    public void OnClickShopIdentify()
    {
        touchCommands.Enqueue(() =>
        {
            int itemIndex = itemScroll.itemSelectedIndex;
            if(itemIndex >= 0)
            {
                Item item = game.player.items[itemIndex];
                game.player.gold -= MyGame.shopIdentifyGold;
                item.isIdentified = true;
                UpdateItemMenu(false);
            }
        });
    }

    /// <summary>
    /// Created once in InitPageGame over tileManager and passed to game.Draw every UpdateGame.
    /// </summary>
    DrawContext drawContext;

    /// <summary>
    /// Both HP bars are one unit wide per HP: hpMax 40 draws a 40-unit red back bar with the
    /// current HP over it. The exp bar spans up to 480 - 108 - 8 - 8 + 4 + 4 = 364 units in
    /// proportion to progress, so 30 of 60 exp gives 182.
    /// </summary>
    private void DrawHeaderBar()
    {
        textFloor.text = game.floorText;
        textLevel.text = string.Format("等级 {0,2}", game.player.level);
        var exp = game.player.exp;
        var needExp = Player.NeedExp(game.player.level);
        textItem.text = string.Format("道具 {0,2}/{1,2}", game.player.items.Count, MyGame.maxItemCount);
        textFood.text = "食物" + game.player.food.ToString();
        textFood.color = game.player.foodColor;
        textGold.text = "黄金" + game.player.gold.ToString();
        textHp.text = string.Format("{0,3}/{1,3}", game.player.hp, game.player.hpMax);
        int textHpWidth = 108;
        int hpBarWidthMax = 480 - textHpWidth - 8 - 8 + 4 + 4;
        imageHpBarDamage.rectTransform.sizeDelta = new Vector2(game.player.hpMax, 8f);
        imageHpBarDamage.color = new Color(0xd0 / 255f, 0f, 0f);
        imageHpBar.rectTransform.sizeDelta = new Vector2(game.player.hp, 8f);
        imageHpBar.color = game.player.isPoisoned ? new Color(128f / 255f, 64f / 255f, 208f / 255f) : new Color(0f, 0xd0 / 255f, 0f);
        imageExpBar.rectTransform.sizeDelta = new Vector2(hpBarWidthMax * exp / needExp, 2f);
        imageExpBar.color = new Color(0xf0 / 255f, 0xd0 / 255f, 0f);
    }

    /// <summary>
    /// Colour by remaining turns: 0 is grey, up to 10 is yellow (negative values included), and
    /// more is white.
    /// </summary>
    private Color GetTempUpColor(int turn)
    {
        if(turn == 0) { return Color.gray; }
        if(turn <= 10) { return Color.yellow; }
        return Color.white;
    }

    /// <summary>
    /// Off leaves the map unscaled but still sets a transparent overlay colour and player chip. The
    /// three sizes use 4, 8 or 13 units per tile with falling white rates. The map is placed 45
    /// units in from the left and 45 above the bottom of the 480 view under the header: a 30-tile
    /// map at size 8 starts at header + 195.
    /// </summary>
    private void DrawMinMap(Color color)
    {
        float whiteRate = 0f;
        Vector2 playerPosition = new Vector2(0f, 0f);
        Color playerColor = new Color(0f, 0f, 0f, 0f);
        if(game.miniMap != MiniMap.Off)
        {
            int chipSize;
            if(game.miniMap == MiniMap.Mini) { chipSize = 4; whiteRate = 0.75f; }
            else if(game.miniMap == MiniMap.Mid) { chipSize = 8; whiteRate = 0.65f; }
            else { chipSize = 13; whiteRate = 0.5f; }
            Vector2 mapPosition = new Vector2(45f, MyGame.headeHeight + 480f - 45f - game.map.Height * chipSize);
            miniMapTexture.SetMiniMapPosition(mapPosition);
            game.map.DrawMini(miniMapTexture);
            // The player chip stays transparent while leaving by the stairs.
            if(game.gameMode != GameMode.StairsOut) { playerColor = color; }
            miniMapTexture.SetScale(chipSize);
            // Converts the player's display centre from 64-unit tiles to minimap units and centres
            // the chip: x 320 is tile 5, so 40 - 4 = 36 units from the map origin at size 8.
            playerPosition = mapPosition + new Vector2(game.player.dispCenterPosition.x / 64f * chipSize - chipSize * 0.5f, game.player.dispCenterPosition.y / 64f * chipSize - chipSize * 0.5f);
        }
        miniMapTexture.SetColor(new Color(color.r, color.g, color.b, whiteRate));
        miniMapTexture.SetPlayerChip(playerPosition, playerColor);
    }
}
