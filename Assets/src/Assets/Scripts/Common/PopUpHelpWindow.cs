/*
 * A help overlay that fills in and shows text and icons for whichever scene is active. Start
 * caches and hides the "EnabledContainer" child and hooks the close triggers. Show switches the
 * container on, re-enables every row whose name ends in "IconContainer", and then dispatches on
 * the scene name to one per-scene method. Each per-scene method sets the description and bookmark
 * texts, loads sprites into numbered icon rows, hides the rows it leaves unused and ends with
 * SetContainerHeight. All lookups go through GameObject.Find by name, so the container must be
 * active before any of them runs. Closing only deactivates the container again.
 */
using System.Linq;
using Assets.Scripts.UnityHelpers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Common
{
/// <summary>
/// Only the `_container` child is switched on and off, never this component's own GameObject.
/// Because of that, `Instance` keeps finding the window while the help is hidden.
/// </summary>
public class PopUpHelpWindow : MonoBehaviour {

    /// <summary>
    /// Set in Start, and every other method uses it. Show and Close_Click therefore need Start to
    /// have run first; before that the field is null.
    /// </summary>
    private GameObject _container;

    /// <summary>
    /// Looked up on every access rather than cached, so it returns whatever help window is in the
    /// current scene, or null if none.
    /// </summary>
    public static PopUpHelpWindow Instance
    {
        get
        {
            // FindObjectOfType searches the loaded objects each time and by default skips inactive
            // ones. It returns null when no active window exists, so callers should check the
            // result or read it again after a scene change.
            return FindObjectOfType<PopUpHelpWindow>();
        }
    }

	// Use this for initialization

	void Start()
	{
		// The child is cached before it is hidden; once inactive it could not be found by
		// GameObject.Find.
		_container = gameObject.transform.Find("EnabledContainer").gameObject;

	    // Any toggle of the swipe panel closes the help window so the two never show together.
	    VericalSwipePanel.Instance.Toggle += VerticalSwipePanel_Toggle;
        // The blocker sits inside the container, so it can only receive clicks while the help is
        // shown. Its handler ignores the event arguments and simply closes.
        _container.FindChild("Blocker").OnClick(Blocker_Clicked);

		// Hidden at start; the window stays loaded and only this container is switched on and off.
		_container.SetActive(false);
	}

    /// <summary>
    /// The signature matches the swipe panel's Toggle event. The sender and arguments are not used,
    /// and the window closes whether the panel opened or shut.
    /// </summary>
    private void VerticalSwipePanel_Toggle(object sender, System.EventArgs e)
    {
        // Deactivating a container that is already inactive changes nothing, so a toggle while the
        // help is hidden has no visible effect.
        Close_Click();
    }

    /// <summary>
    /// This is the common exit for both handlers above. It only hides the container; texts,
    /// sprites, hidden rows and the panel height stay as the last Show left them until the next
    /// Show rewrites them.
    /// </summary>
    public void Close_Click()
    {
		_container.SetActive(false);
    }

    /// <summary>
    /// The clicked screen position or other data in the arguments is ignored; any click on the
    /// blocker closes the window.
    /// </summary>
    private void Blocker_Clicked(ControllerScreenEventArgs args)
    {
        Close_Click();
    }

    /// <summary>
    /// Activating the container first is required: every per-scene method below finds its elements
    /// by GameObject.Find, which only sees active objects.
    /// </summary>
    public void Show()
    {
        _container.SetActive(true);
        // Rows an earlier Show hid are shown again, as GameObject.Find below only sees active ones.
        foreach (var row in _container.GetComponentsInChildren<Transform>(true).Where(t => t.name.EndsWith("IconContainer")))
            row.gameObject.SetActive(true);

        // The scene is read on every call, so the content always matches the scene that is active
        // when Show runs.
        var scene = SceneManager.GetActiveScene();
        // Scenes not listed just show the container with every row, and the text and icons set last.
        switch (scene.name)
        {
            // Matching is an exact, case-sensitive string comparison. A renamed scene falls
            // through silently to the default behaviour described above.
            case "Battle":
                BattleSceneOpen();
                break;
            case "CardCollection":
                CollectionsOpen();
                break;
            case "GlobalMap":
                GlobalSceneOpen();
                break;
            case "Inventory":
                InventoryOpen();
                break;
            case "InventorySpells":
                InventorySpellsOpen();
                break;
            case "Shop":
                ShopOpen();
                break;
        }
    }

    /// <summary>
    /// Fills the description, the bookmark text and the first two icon rows, then hides rows 3 to 7
    /// so the panel ends up with two icon rows under the bookmark.
    /// </summary>
    private void BattleSceneOpen()
    {
        // GameObject.Find returns null for a missing or inactive object. The GetComponent call
        // right after it would then throw, and the rest of this method would not run.
        GameObject sceneDescription = GameObject.Find("SceneDescription");
        // The color tags are Unity rich text; they render as yellow only if rich text is enabled
        // on this Text component, otherwise they appear literally.
        sceneDescription.GetComponent<Text>().text =
            "This is a Battle Scene. Your units are at the bottom and your enemy's ones are at the top of the screen." +
            " The goal is to kill enemy's units before he kills yours." +
            "<color=#ffff00ff>Melee attacks of units cannot be performed if there is a friendly or enemy unit which " +
            "blocks line of sight. Ranged attacks cannot be performed when there is a double block.</color>" +
            " Use abilities to get advantage. <color=#ffff00ff> The bars on the left of card images are health, protection an attack power. Icons on the right are buffs/debuffs.</color>";

        GameObject bookMarkText = GameObject.Find("BookMarkText");
        bookMarkText.GetComponent<Text>().text = "By tapping this object you can access navigation panel.";

        GameObject customIcon = GameObject.Find("CustomIcon");
        // Resources.Load takes a path under a Resources folder without the file extension. A wrong
        // path yields null, which AdjustSizeSet then dereferences.
        AdjustSizeSet(Resources.Load<Sprite>("AbilityIcons/KAbilityTest"), customIcon.GetComponent<Image>());
        GameObject customIconText = GameObject.Find("CustomIconText");
        customIconText.GetComponent<Text>().text = "Ability of a currently selected unit." +
                                                    "<color=#ffff00ff> You can get its detailed information " +
                                                    "by long pressing on it.</color>";

        // The same BuffsTest sprite is reused in the collection and inventory help for their
        // ability rows.
        GameObject custom2Icon = GameObject.Find("Custom2Icon");
        AdjustSizeSet(Resources.Load<Sprite>("Other/BuffsTest"), custom2Icon.GetComponent<Image>());
        GameObject custom2IconText = GameObject.Find("Custom2IconText");
        custom2IconText.GetComponent<Text>().text = "Current buffs and debuffs of a unit." +
                                                    "<color=#ffff00ff> Long press to get detailed" +
                                                    " information about it.</color>";
        // Unused rows are hidden so they take no space; Show has made them active again, so
        // GameObject.Find finds them.
        GameObject.Find("Custom3IconContainer").SetActive(false);
        GameObject.Find("Custom4IconContainer").SetActive(false);
        GameObject.Find("Custom5IconContainer").SetActive(false);
        GameObject.Find("Custom6IconContainer").SetActive(false);
        GameObject.Find("Custom7IconContainer").SetActive(false);

        // 3 rows: the bookmark row plus the two icon rows shown above.
        SetContainerHeight(3, sceneDescription);
    }

    /// <summary>
    /// Same layout as the battle help: two icon rows filled, rows 3 to 7 hidden, height for three
    /// rows. Only the texts and the flag sprites differ.
    /// </summary>
    private void GlobalSceneOpen()
    {
        
        // All objects are looked up first and used afterwards. A null from Find still only throws
        // at the line that first uses it, so the texts set before that line keep their new values.
        GameObject sceneDescription = GameObject.Find("SceneDescription");
        GameObject bookMarkText = GameObject.Find("BookMarkText");

        GameObject customIcon = GameObject.Find("CustomIcon");
        GameObject customIconText = GameObject.Find("CustomIconText");
        GameObject custom2Icon = GameObject.Find("Custom2Icon");
        GameObject custom2IconText = GameObject.Find("Custom2IconText");

        // The whole description is wrapped in one yellow tag, unlike the battle text, where only
        // parts are highlighted.
        sceneDescription.GetComponent<Text>().text = "<color=#ffff00ff>This is a Global Map. You can see your main and side " +
                                                        "quests there and choose which quest you want to play next.</color>";

        bookMarkText.GetComponent<Text>().text = "By tapping this object you can access navigation panel.";

        AdjustSizeSet(Resources.Load<Sprite>("Other/FlagSprite"), customIcon.GetComponent<Image>());
        customIconText.GetComponent<Text>().text = "Main quest marker on map.";

        AdjustSizeSet(Resources.Load<Sprite>("Other/FlagSpriteSide"), custom2Icon.GetComponent<Image>());
        custom2IconText.GetComponent<Text>().text = "Side quest marker on map.";
        GameObject.Find("Custom3IconContainer").SetActive(false);
        GameObject.Find("Custom4IconContainer").SetActive(false);
        GameObject.Find("Custom5IconContainer").SetActive(false);
        GameObject.Find("Custom6IconContainer").SetActive(false);
        GameObject.Find("Custom7IconContainer").SetActive(false);

        // Same count as the battle help: bookmark row plus two icon rows.
        SetContainerHeight(3, sceneDescription);
    }

    /// <summary>
    /// Unlike the other scenes, this one hides no rows, so it relies on all rows still being active
    /// from the scene setup.
    /// </summary>
    private void CollectionsOpen()
    {
        // Sixteen icon and text objects are looked up here, eight rows in all. Any row whose
        // container was left inactive by the scene setup makes its Find return null.
        GameObject sceneDescription = GameObject.Find("SceneDescription");
        GameObject bookMarkText = GameObject.Find("BookMarkText");

        GameObject customIcon = GameObject.Find("CustomIcon");
        GameObject customIconText = GameObject.Find("CustomIconText");
        GameObject custom2Icon = GameObject.Find("Custom2Icon");
        GameObject custom2IconText = GameObject.Find("Custom2IconText");
        GameObject custom3Icon = GameObject.Find("Custom3Icon");
        GameObject custom3IconText = GameObject.Find("Custom3IconText");
        GameObject custom4Icon = GameObject.Find("Custom4Icon");
        GameObject custom4IconText = GameObject.Find("Custom4IconText");
        GameObject custom5Icon = GameObject.Find("Custom5Icon");
        GameObject custom5IconText = GameObject.Find("Custom5IconText");
        GameObject custom6Icon = GameObject.Find("Custom6Icon");
        GameObject custom6IconText = GameObject.Find("Custom6IconText");
        GameObject custom7Icon = GameObject.Find("Custom7Icon");
        GameObject custom7IconText = GameObject.Find("Custom7IconText");
        GameObject custom8Icon = GameObject.Find("Custom8Icon");
        GameObject custom8IconText = GameObject.Find("Custom8IconText");

        // The escaped quotes put the tab name "Magic" in quotation marks in the displayed text.
        sceneDescription.GetComponent<Text>().text =
            "This is Collection Scene. <color=#ffff00ff>You can learn about all units and their evolve forms there. Also on \"Magic\" tab you can " +
            "learn about all magic cards available for different hero classes.</color>";
        bookMarkText.GetComponent<Text>().text = "By tapping this object you can access navigation panel.";
        // Each AdjustSizeSet call fixes the row's icon to height 80. Rows with wide sprites, such
        // as a card image, get wider slots than square stat icons.
        AdjustSizeSet(Resources.Load<Sprite>("Other/TestCard"), customIcon.GetComponent<Image>());
        customIconText.GetComponent<Text>().text =
            "Selected card icon (right side of the screen).<color=#ffff00ff> Tap it to see a card description. </color>";
        AdjustSizeSet(Resources.Load<Sprite>("Other/MagicCardTest"), custom2Icon.GetComponent<Image>());
        custom2IconText.GetComponent<Text>().text =
            "Selected magic card (right side of the screen in \"Magic\" tab)." +
            "<color=#ffff00ff> Tap to see detailed information about this skill.</color>";
        AdjustSizeSet(Resources.Load<Sprite>("Other/BuffsTest"), custom3Icon.GetComponent<Image>());
        custom3IconText.GetComponent<Text>().text =
            "Selected unit abilities.<color=#ffff00ff> Tap it to see a card description. </color>";
        // Rows 4 to 6 show the attack, defence and health sprites, the same ones the inventory
        // help uses for its rows 4 to 6.
        AdjustSizeSet(Resources.Load<Sprite>("Other/Attack"), custom4Icon.GetComponent<Image>());
        custom4IconText.GetComponent<Text>().text = "Selected unit attack power.";
        AdjustSizeSet(Resources.Load<Sprite>("Other/Defence"), custom5Icon.GetComponent<Image>());
        custom5IconText.GetComponent<Text>().text = "Selected unit defence.";
        AdjustSizeSet(Resources.Load<Sprite>("Other/Health"), custom6Icon.GetComponent<Image>());
        custom6IconText.GetComponent<Text>().text = "Selected unit health.";
        AdjustSizeSet(Resources.Load<Sprite>("Other/AbilityDamage"), custom7Icon.GetComponent<Image>());
        custom7IconText.GetComponent<Text>().text = "Selected magic skill (\"Magic\" tab) damage.";
        AdjustSizeSet(Resources.Load<Sprite>("Other/AbilityDuration"), custom8Icon.GetComponent<Image>());
        custom8IconText.GetComponent<Text>().text =
            "Selected magic skill (\"Magic\" tab) duration if this skill has any.";

        // 9 rows: the bookmark row plus the eight icon rows filled above.
        SetContainerHeight(9, sceneDescription);
    }

    /// <summary>
    /// Only the two text elements are looked up. The shop help has no icons; every row from 1 to 7
    /// is hidden below.
    /// </summary>
    private void ShopOpen()
    {
        GameObject sceneDescription = GameObject.Find("SceneDescription");
        GameObject bookMarkText = GameObject.Find("BookMarkText");

        // This text is set before the rows are hidden, and either order would work because nothing
        // here depends on the rows' state.
        sceneDescription.GetComponent<Text>().text =
            "This is Shop. <color=#ffff00ff>You can buy there spell cards, creature cards and gold.</color>";
        bookMarkText.GetComponent<Text>().text = "By tapping this object you can access navigation panel.";

        // All icon rows are hidden here, leaving only the description and the bookmark row.
        GameObject.Find("CustomIconContainer").SetActive(false);
        GameObject.Find("Custom2IconContainer").SetActive(false);
        GameObject.Find("Custom3IconContainer").SetActive(false);
        GameObject.Find("Custom4IconContainer").SetActive(false);
        GameObject.Find("Custom5IconContainer").SetActive(false);
        GameObject.Find("Custom6IconContainer").SetActive(false);
        GameObject.Find("Custom7IconContainer").SetActive(false);

        // 1 row: only the bookmark row remains.
        SetContainerHeight(1, sceneDescription);
    }

    /// <summary>
    /// Fills three icon rows for spell cards: damage, duration and sell price. Rows 4 to 7 are
    /// hidden and the height is set for four rows.
    /// </summary>
    private void InventorySpellsOpen()
    {
        GameObject sceneDescription = GameObject.Find("SceneDescription");
        GameObject bookMarkText = GameObject.Find("BookMarkText");

        // The trailing space after the closing tag becomes part of the displayed string.
        sceneDescription.GetComponent<Text>().text =
            "This is your Magic Inventory. You can see all your hero spell card there and " +
            "learn detailed information about them. Also you can sell all unnecessary spell cards there." +
            "<color=#ffff00ff> " +
            "Every spell card has its class(the hero class who is able to use it). So many hero spells may be useless for " +
            "your hero and you can sell them.</color> ";

        bookMarkText.GetComponent<Text>().text = "By tapping this object you can access navigation panel.";

        // These lookups come after the texts are set. A missing description object therefore
        // throws before any icon is looked up.
        GameObject customIcon = GameObject.Find("CustomIcon");
        GameObject customIconText = GameObject.Find("CustomIconText");
        GameObject custom2Icon = GameObject.Find("Custom2Icon");
        GameObject custom2IconText = GameObject.Find("Custom2IconText");
        GameObject custom3Icon = GameObject.Find("Custom3Icon");
        GameObject custom3IconText = GameObject.Find("Custom3IconText");

        // The damage and duration sprites are shared with the collection help's magic rows 7 and
        // 8.
        AdjustSizeSet(Resources.Load<Sprite>("Other/AbilityDamage"), customIcon.GetComponent<Image>());
        customIconText.GetComponent<Text>().text = "Selected magic card damage comparing to your standard damage";
        AdjustSizeSet(Resources.Load<Sprite>("Other/AbilityDuration"), custom2Icon.GetComponent<Image>());
        custom2IconText.GetComponent<Text>().text = "Selected magec card duration. Shows number of battle turns.";
        // The Gold sprite also marks the sell price row in the unit inventory help.
        AdjustSizeSet(Resources.Load<Sprite>("Other/Gold"), custom3Icon.GetComponent<Image>());
        custom3IconText.GetComponent<Text>().text = "Selected magic card sell price.";
        GameObject.Find("Custom4IconContainer").SetActive(false);
        GameObject.Find("Custom5IconContainer").SetActive(false);
        GameObject.Find("Custom6IconContainer").SetActive(false);
        GameObject.Find("Custom7IconContainer").SetActive(false);

        // 4 rows: the bookmark row plus three icon rows.
        SetContainerHeight(4, sceneDescription);
    }

    /// <summary>
    /// Uses twelve icon rows, more than any other scene; all of them must be active in the scene
    /// for Find to return them.
    /// </summary>
    private void InventoryOpen()
    {
        GameObject sceneDescription = GameObject.Find("SceneDescription");
        GameObject bookMarkText = GameObject.Find("BookMarkText");

        // Twelve icon rows are looked up, numbered 1 to 12. None are hidden here, so the row
        // containers must all be active for these lookups to succeed.
        GameObject customIcon = GameObject.Find("CustomIcon");
        GameObject customIconText = GameObject.Find("CustomIconText");
        GameObject custom2Icon = GameObject.Find("Custom2Icon");
        GameObject custom2IconText = GameObject.Find("Custom2IconText");
        GameObject custom3Icon = GameObject.Find("Custom3Icon");
        GameObject custom3IconText = GameObject.Find("Custom3IconText");
        GameObject custom4Icon = GameObject.Find("Custom4Icon");
        GameObject custom4IconText = GameObject.Find("Custom4IconText");
        GameObject custom5Icon = GameObject.Find("Custom5Icon");
        GameObject custom5IconText = GameObject.Find("Custom5IconText");
        GameObject custom6Icon = GameObject.Find("Custom6Icon");
        GameObject custom6IconText = GameObject.Find("Custom6IconText");
        GameObject custom7Icon = GameObject.Find("Custom7Icon");
        GameObject custom7IconText = GameObject.Find("Custom7IconText");
        GameObject custom8Icon = GameObject.Find("Custom8Icon");
        GameObject custom8IconText = GameObject.Find("Custom8IconText");
        GameObject custom9Icon = GameObject.Find("Custom9Icon");
        GameObject custom9IconText = GameObject.Find("Custom9IconText");
        GameObject custom10Icon = GameObject.Find("Custom10Icon");
        GameObject custom10IconText = GameObject.Find("Custom10IconText");
        GameObject custom11Icon = GameObject.Find("Custom11Icon");
        GameObject custom11IconText = GameObject.Find("Custom11IconText");
        GameObject custom12Icon = GameObject.Find("Custom12Icon");
        GameObject custom12IconText = GameObject.Find("Custom12IconText");

        // Mixes a yellow highlighted part with plain instructions about moving units in and out of
        // the battle formation.
        sceneDescription.GetComponent<Text>().text =
            "This is your Inventory. <color=#ffff00ff>You can find all units you have, your hero and " +
            "all detailed information about them there. Also you can upgrade your units and your hero there." +
            "</color> Double tap on a unit to move to or from the battle formation (right side of a screen). " +
            "You also can tap on a unit and then tap on a position you would like it take.";

        bookMarkText.GetComponent<Text>().text = "By tapping this object you can access navigation panel.";
        // Row 1 holds the selected card. Rows 2 to 6 hold the sell price, abilities and the three
        // unit stats, and rows 7 to 11 hold the five hero attributes.
        AdjustSizeSet(Resources.Load<Sprite>("Other/TestCard"), customIcon.GetComponent<Image>());
        customIconText.GetComponent<Text>().text =
            "Selected card icon (left side of the screen).<color=#ffff00ff> Tap it to upgrade this unit (if not a hero). </color>";
        AdjustSizeSet(Resources.Load<Sprite>("Other/Gold"), custom2Icon.GetComponent<Image>());
        custom2IconText.GetComponent<Text>().text = "Selected unit sell price.";
        AdjustSizeSet(Resources.Load<Sprite>("Other/BuffsTest"), custom3Icon.GetComponent<Image>());
        custom3IconText.GetComponent<Text>().text =
            "Selected unit abilities.<color=#ffff00ff> Tap it to see detailed information about abilities. </color>";
        AdjustSizeSet(Resources.Load<Sprite>("Other/Attack"), custom4Icon.GetComponent<Image>());
        custom4IconText.GetComponent<Text>().text = "Selected unit attack power.";
        AdjustSizeSet(Resources.Load<Sprite>("Other/Defence"), custom5Icon.GetComponent<Image>());
        custom5IconText.GetComponent<Text>().text = "Selected unit defence.";
        AdjustSizeSet(Resources.Load<Sprite>("Other/Health"), custom6Icon.GetComponent<Image>());
        custom6IconText.GetComponent<Text>().text = "Selected unit health.";
        AdjustSizeSet(Resources.Load<Sprite>("Other/Strength"), custom7Icon.GetComponent<Image>());
        custom7IconText.GetComponent<Text>().text = "Hero's strength. <color=#ffff00ff>Tap to get more information.</color>";
        AdjustSizeSet(Resources.Load<Sprite>("Other/Stamina"), custom8Icon.GetComponent<Image>());
        custom8IconText.GetComponent<Text>().text = "Hero's stamina. <color=#ffff00ff>Tap to get more information.</color>";
        AdjustSizeSet(Resources.Load<Sprite>("Other/Luck"), custom9Icon.GetComponent<Image>());
        custom9IconText.GetComponent<Text>().text = "Hero's luck. <color=#ffff00ff>Tap to get more information.</color>";
        AdjustSizeSet(Resources.Load<Sprite>("Other/Intelligence"), custom10Icon.GetComponent<Image>());
        custom10IconText.GetComponent<Text>().text = "Hero's intellect. <color=#ffff00ff>Tap to get more information.</color>";
        AdjustSizeSet(Resources.Load<Sprite>("Other/Agility"), custom11Icon.GetComponent<Image>());
        custom11IconText.GetComponent<Text>().text = "Hero's agility. <color=#ffff00ff>Tap to get more information.</color>";
        // The last row explains the mark sprite shown on cards that are ready to evolve or be
        // upgraded.
        AdjustSizeSet(Resources.Load<Sprite>("Other/Mark"), custom12Icon.GetComponent<Image>());
        custom12IconText.GetComponent<Text>().text =
            "<color=#ffff00ff>This mark on a card shows that it meets all necessary requirements to evolve or to be upgradet (for a hero). </color>";

        // 13 rows: the bookmark row plus the twelve icon rows.
        SetContainerHeight(13, sceneDescription);
    }

    /// <summary>
    /// Fits a sprite into an icon slot at a fixed height of 80 while keeping its aspect ratio.
    /// </summary>
    private void AdjustSizeSet(Sprite sprite, Image sizedImage)
    {
        // Width-to-height ratio of the sprite; a sprite that failed to load would make this throw
        // before anything is set.
        float coefficient = sprite.bounds.size.x / sprite.bounds.size.y;
        // Example: a 120 by 60 sprite gives a coefficient of 2 and a slot of 160 by 80.
        sizedImage.rectTransform.sizeDelta = new Vector2(80.0f * coefficient, 80.0f);
        // Only this line changes the picture. An icon slot that a scene does not fill keeps the
        // sprite and size from the last call that set it.
        sizedImage.sprite = sprite;
    }

    /// <summary>
    /// Resizes the help panel to fit the description plus the given number of rows, all taken to
    /// share the bookmark row's height.
    /// </summary>
    private void SetContainerHeight(int numberOfActiveElements, GameObject sceneDescription)
    {
        // Both containers are found by name on each call, like the other elements. They are only
        // found while active, which Show ensures by activating the container first.
        GameObject bookMarkContainer = GameObject.Find("BookMarkContainer");
        GameObject helpPanelContainer = GameObject.Find("HelpPanelContainer");

        // The description's height is read as set in the layout, not from the length of the text
        // just assigned.
        float defaultDescriptionHeight = 
            sceneDescription.GetComponent<RectTransform>().sizeDelta.y;

        // The bookmark row's layout height is used for every row. Icon rows taller than the
        // bookmark row would make the panel too short for its content.
        float singleCardHeight =
            bookMarkContainer.GetComponent<RectTransform>().sizeDelta.y;

        // Only the height changes; width is kept. Example: description 200, row 90 and 3 rows give
        // 200 + 90 * 3 = 470.
        helpPanelContainer.GetComponent<RectTransform>().sizeDelta =
            new Vector2(helpPanelContainer.GetComponent<RectTransform>().sizeDelta.x,
                defaultDescriptionHeight + singleCardHeight * numberOfActiveElements);
    }
}
}
