/// <summary>
/// A clickable screen button. TryHandleClick checks GameMain's pointer state against the box formed
/// by PosX, PosY, Width and Height, and sets IsHovered. Draw reads IsHovered to pick the
/// highlighted look. Execute sends ActionId and Payload on to a handler. Draw picks one of three
/// looks: a left-style skin, an icon with an optional focus marker, or a primary skin captioned
/// with Label.
/// </summary>
public class MenuButton {
	public TextCallback OnSelected;
	public string Label;
	public string[] Tags;
	public IActionHandler Action;
	public int ActionId;
	public bool IsVisible=true;
	public Texture2 Icon;
	public int PosX;
	public int PosY;
	public int Width=Screen2.ButtonWidth;
	public int Height=Screen2.ButtonHeight;
	public int Spacing;
	private int state;
	public bool IsHovered;
	public object Payload;
	/// <summary>
	/// Loaded once for the type and shared by every button. Draw compares Icon to it by reference
	/// to decide where the focus marker goes.
	/// </summary>
	public static Texture2 CloseIcon=GameMain.LoadImage("/close.png");
	public bool IsLeftAligned;
	public int LayoutState;
	public MenuButton(){
	}
	public MenuButton(string label,IActionHandler handler,int actionId,object payload,int x,int y){
		Label=label;
		ActionId=actionId;
		Action=handler;
		Payload=payload;
		PosX=x;
		PosY=y;
	}
	public MenuButton(string label,IActionHandler handler,int actionId,object payload){
		Label=label;
		ActionId=actionId;
		Action=handler;
		Payload=payload;
	}
	public MenuButton(string label,IActionHandler handler,int actionId):this(label,handler,actionId,null){
	}
	public MenuButton(string label,int actionId,object payload){
		Label=label;
		ActionId=actionId;
		Payload=payload;
	}
	public MenuButton(string label,int actionId){
		Label=label;
		ActionId=actionId;
	}
	public MenuButton(string label,int actionId,int x,int y){
		Label=label;
		ActionId=actionId;
		PosX=x;
		PosY=y;
	}
	public void RaiseSelected(string text){
		if(OnSelected!=null){
			OnSelected(text);
		}
	}
	/// <summary>
	/// Draw treats LayoutState 1 as a width of 160, so the drawn width stays 160 even if Width
	/// changes later. TryHandleClick still uses Width for the hit box.
	/// </summary>
	public void ApplyCompactLayout(){
		LayoutState=1;
		Width=160;
		Spacing=80;
	}
	/// <summary>
	/// Touch state is reset first, and an ActionId of 0 or below does nothing more. A set Action
	/// takes precedence; otherwise GameMain.GameScreenView receives the call.
	/// </summary>
	public void Execute(){
		GameMain.ResetTouchState();
		if(ActionId>0){
			if(Action!=null){
				Action.perform(ActionId,Payload);
				return;
			}
			GameMain.GameScreenView.perform(ActionId,Payload);
		}
	}
	public void Draw(GuiPainter painter){
		if(IsLeftAligned){
			// The left-aligned look draws only the skin, with no Icon and no Label caption.
			ButtonSkin.DrawButton("left",ButtonSkin.ScaledRect(painter,((float)(PosX)),((float)(PosY)),((float)(Width)),((float)(Height))),IsHovered);
			return;
		}
		if(Icon!=null){
			painter.DrawIconAt(Icon,PosX,PosY,0,false);
			if(IsHovered){
				// With PosX 100 and PosY 40, the marker lands at (111, 51) for the close icon and
				// at (117, 51) for any other icon.
				painter.DrawIconAt(BattleScene.FocusImage,PosX+((Icon==CloseIcon)?(11):(17)),PosY+11,3,false);
				return;
			}
		}else{
			// With no Icon and a null or empty Label, nothing is drawn.
			if(!string.IsNullOrEmpty(Label)){
				int width=(LayoutState==1)?(160):(Width);
				UnityEngine.Rect rect=ButtonSkin.ScaledRect(painter,((float)(PosX)),((float)(PosY)),((float)(width)),((float)(Height)));
				ButtonSkin.DrawButton("primary",rect,IsHovered);
				ButtonSkin.DrawCaption(rect,Label);
			}
		}
	}
	/// <summary>
	/// The height is fixed at 24 here rather than taken from a button's Height.
	/// </summary>
	public static void DrawPrimary(GuiPainter painter,float x,float y,int width,bool hovered){
		ButtonSkin.DrawButton("primary",ButtonSkin.ScaledRect(painter,x,y,((float)(width)),24f),hovered);
	}
	public bool TryHandleClick(){
		IsHovered=false;
		// IsHovered was just cleared, so it ends up true only while the pointer is down inside the
		// box. A click counts only when the pointer is released and still, which plays a haptic
		// and returns true.
		if(GameMain.IsTouchReleasedInArea(PosX,PosY,Width,Height)){
			if(GameMain.IsPointerDown){
				IsHovered=true;
			}
			if(GameMain.IsPointerReleased&&GameMain.IsPointerStill){
				Haptics.Play(Haptics.llc,((float)(10)));
				return true;
			}
		}
		return false;
	}
}
