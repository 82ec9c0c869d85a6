using UnityEngine;
using UnityEngine.UI;

// Intended for screens that show a list of buttons, but not necessarily a list of anything.
// Holds some common behaviour which works best with a menu of a few dozen or fewer buttons.
// The buttons should all be active at all times.
public abstract class ListScreen : MenuScreen {
	public Button menuButtonPrefab;
	public VerticalLayoutGroup buttonList;
    public ScrollRect listScrollRect;
    public Button upButton;
    public Button downButton;

	protected abstract void AddListItems();
	protected abstract void OnButtonClicked(Button clickedButton);
	
	protected override void Start() {
		base.Start();
        // Each arrow moves 100 pixels relative to screen height; on an 800-pixel screen that is
        // 0.125 of the scroll range, clamped to 0 to 1.
        upButton.onClick.AddListener(()=>{MoveList(100f);});
        downButton.onClick.AddListener(()=>{MoveList(-100f);});
	}

    public override void Init() {
        FillList();
    }

    protected override void OnDisable() {
        base.OnDisable();
        ClearList();
    }

	
	private void FillList() {
		// Clearing first keeps repeated Init calls from duplicating buttons.
		ClearList();
		AddListItems();
	}

	private void ClearList() {
		foreach(Transform child in buttonList.transform) {
			Destroy(child.gameObject);
		}
	}
	
	protected Button AddListButton() {
		Button button = (Button)Instantiate(menuButtonPrefab, buttonList.transform.position, Quaternion.identity);
		// Passing false keeps the prefab's local layout so the layout group places it.
		button.transform.SetParent(buttonList.transform, false);
        button.transform.localPosition = Vector3.zero;
        button.onClick.AddListener(MenuMaster.PlayClick);
        // The closure captures this button so the subclass knows which one was clicked.
        button.onClick.AddListener(()=>OnButtonClicked(button));
        return button;
    }

    private void MoveList(float amount) {
		listScrollRect.verticalNormalizedPosition = Mathf.Clamp01(listScrollRect.verticalNormalizedPosition + amount/Screen.height);
    }
}
