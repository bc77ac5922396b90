/*
 * Sets up the multiplayer player-edit screen for three players whose data lives in MPManager, and
 * switches the game mode to multiplayer. Start wires each player area's edit button, avatar
 * controller and name field, and saves name edits straight into MPManager. OnEditClicked hides the
 * other areas and the bottom buttons, then points the shared PlayerEditController at the chosen
 * player's controller, index and name field. It shows the edit panel either after the area's tween
 * plays forward (first two areas) or at once (third area). The onHide callback it installs later
 * restores everything it hid.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using SVGImporter;

public class MPlayerEdit : MonoBehaviour{

    /// <summary>
    /// Needs at least three entries; entry i belongs to MPManager player i and must contain a
    /// Button, a PlayerController and an InputField among its children.
    /// </summary>
    public RectTransform[] playerArea;
    private PlayerController[] playerControllers;
    private InputField[] inputFieldsName;
    public PlayerEditController playerEditController;
    public GameObject panelButtons;
    public SVGImage bkgImage;


    void Start () {

        UserDataManager.get().gameMode = UserDataManager.GameMode.MULTY_PLAYER;

        playerControllers = new PlayerController[3];
        inputFieldsName = new InputField[3];

        for (int i = 0; i < 3; i++){
            
            RectTransform t = playerArea[i];
            Button btn = t.GetComponentInChildren<Button>();
            // Each lambda captures its own copy of the index; capturing i itself would make every
            // handler see 3 once the loop ends.
            int temp = i;
            btn.onClick.AddListener(() => {
                OnEditClicked(temp);
            });

            playerControllers[i] = t.GetComponentInChildren<PlayerController>();
            playerControllers[i].Init(MPManager.get().players[i],true); 

            inputFieldsName[i] = t.GetComponentInChildren<InputField>();
            // Each finished edit overwrites that player's name and saves the whole player list.
            inputFieldsName[i].onEndEdit.AddListener(( string name) => {
                MPManager.get().players[temp].name = name;
                MPManager.get().SavePlayers();
            });
            inputFieldsName[i].text = MPManager.get().players[i].name;

        }

        // The order of the buttons under panelButtons matters: the first returns to the menu and
        // the second starts the game, so reordering the children swaps them.
        Button[] btns = panelButtons.GetComponentsInChildren<Button>();
        btns[0].onClick.AddListener(()=>{
            SceneManager.LoadScene("MenuScene");
        });

        btns[1].onClick.AddListener(()=>{
            SceneManager.LoadScene("GameScene");
        });

        // When Is2X1 reports true, the background is stretched horizontally by a tween that
        // finishes almost at once.
        if (UserDataManager.get().Is2X1()){
            bkgImage.rectTransform.DOScaleX(1.11f,0.01f);        
        }   
        
        
    }

    private void OnEditClicked(int playerIndex) {

        panelButtons.SetActive(false);
        SetVisibleAllPlayers(false);

        RectTransform rect = playerArea[playerIndex]; 
        // Passing true also finds the button while it is inactive, so the lookup still works after
        // a previous edit hid it.
        Button btnEdit = rect.GetComponentInChildren<Button>(true); 
        btnEdit.gameObject.SetActive(false);      
        // Re-enables only the chosen area after SetVisibleAllPlayers(false) hid all three.
        rect.gameObject.SetActive(true);        
        playerEditController.playerController = playerControllers[playerIndex];  
        playerEditController.selectedPlayerIndex = playerIndex;
        playerEditController.inputFieldName = inputFieldsName[playerIndex];
        playerEditController.UpdatePreview();
                                
        // Areas 0 and 1 slide through their DOTweenAnimation before the panel opens; area 2 opens
        // the panel with no animation.
        if (playerIndex < 2) {
            DOTweenAnimation tween = playerArea[playerIndex].GetComponent<DOTweenAnimation>();
            playerEditController.onHide = () => {  
                // Clearing first keeps restore handlers from earlier edits from stacking and
                // running several times on one rewind.
                tween.onRewind.RemoveAllListeners();                
                tween.onRewind.AddListener(() => {    
                    SetVisibleAllPlayers(true);
                    panelButtons.SetActive(true);
                    btnEdit.gameObject.SetActive(true);                        
                });   
                // Playing backwards raises onRewind when the tween reaches its start, and that is
                // when the hidden areas and buttons come back.
                tween.DOPlayBackwards();                                                                                                                                                             
            };
            // Cleared for the same reason as onRewind, so the edit panel is shown once per click.
            tween.onComplete.RemoveAllListeners();
            tween.onComplete.AddListener(() => {
                playerEditController.ShowEditPanel();
            }); 
            tween.DOPlayForward();                                       
        } else {
            playerEditController.ShowEditPanel();
            playerEditController.onHide = () => {      
                SetVisibleAllPlayers(true);                                              
                panelButtons.SetActive(true);
                btnEdit.gameObject.SetActive(true);
            };
        }
                
    }

    private void SetVisibleAllPlayers(bool visible){
        for (int i = 0; i < 3; i++){
            playerArea[i].gameObject.SetActive(visible);
        }     
    }

}
