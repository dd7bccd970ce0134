/*
 * Runs the in-game mailbox screen: it requests letter lists and letter contents from the server,
 * decodes the replies, and draws and handles input for a list of letters, the selected letter's
 * reward strip, and popups for notices and reward details. Static HandleMessage is the single
 * entry point for every server reply and updates the current panel through the static instance
 * field, but only while that panel is the active dialog. Most user actions set busy, send one
 * request through Send, and wait for the matching reply to clear busy. When the newer full-list
 * request fails, the panel switches to a paged legacy protocol and stays on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

#nullable disable
public sealed class MailboxPanel : ButtonScreen
{
  /// <summary>
  /// Panel that server replies are routed to; set by SwitchToMe and cleared by Reset or when the
  /// panel is closed.
  /// </summary>
  private static MailboxPanel instance;
  /// <summary>
  /// Count shown on the claim-all badge. It is kept across panel instances and is updated by count,
  /// list and page replies even when no panel is open.
  /// </summary>
  private static int unclaimedMailCount;
  /// <summary>
  /// Starts at -60 so the first RefreshUnreadCount call is never held back by the 20 second
  /// throttle.
  /// </summary>
  private static float lastCountRequestTime = -60f;
  /// <summary>
  /// Player whose data the static state belongs to; -1 until RefreshUnreadCount first records a
  /// navigator id.
  /// </summary>
  private static int playerId = -1;
  /// <summary>
  /// All layout rects are in the 960x540 virtual space that InterfaceRenderer.ToScreenRect and
  /// VirtualMousePosition use.
  /// </summary>
  private static readonly Rect RewardStripRect = new Rect(435f, 300f, 442f, 91f);
  private static readonly Rect LetterListRect = new Rect(72f, 141f, 316f, 292f);
  private static readonly Rect CloseButtonRect = new Rect(851f, 29f, 47f, 43f);
  private static readonly Rect SideButtonRect = new Rect(30f, 462f, 101f, 35f);
  private static readonly Rect ClaimButtonRect = new Rect(548f, 399f, 145f, 32f);
  private static readonly Rect DeleteButtonRect = new Rect(710f, 399f, 145f, 32f);
  private static readonly Rect LeftActionButtonRect = new Rect(74f, 469f, 139f, 33f);
  private static readonly Rect MiddleActionButtonRect = new Rect(225f, 469f, 181f, 33f);
  private static readonly Rect ClaimAllButtonRect = new Rect(718f, 465f, 177f, 39f);
  private static readonly Rect HelpButtonRect = new Rect(799f, 30f, 39f, 39f);
  private static readonly Color PanelColor = new Color(0.025f, 0.085f, 0.16f);
  private static readonly Color BorderColor = new Color(0.74f, 0.5f, 0.17f);
  private static readonly Color TextColor = new Color(1f, 0.94f, 0.8f);
  /// <summary>
  /// Letters are replaced wholesale by list replies, or grown in place when a legacy page is
  /// appended.
  /// </summary>
  private MailLetter[] letters = new MailLetter[0];
  private MailReward[] rewards = new MailReward[0];
  /// <summary>
  /// Held by reference, so a contents reply that updates it also updates the same object inside
  /// letters.
  /// </summary>
  private MailLetter selectedLetter;
  /// <summary>
  /// When non-null, the reward detail overlay is shown and Update handles only that overlay's
  /// input.
  /// </summary>
  private MailReward inspectedReward;
  private float detailScroll;
  private int page;
  private int filterTab;
  /// <summary>
  /// Horizontal offset of the reward strip in virtual pixels, kept between 0 and RewardStripWidth
  /// minus the strip width.
  /// </summary>
  private float rewardScroll;
  private float rewardDragLastX;
  /// <summary>
  /// Total movement of the current drag; under 6 pixels the release counts as a tap on a reward
  /// slot.
  /// </summary>
  private float rewardDragDistance;
  /// <summary>
  /// Inertia speed in virtual pixels per second, applied and decayed in Update while not dragging.
  /// </summary>
  private float rewardVelocity;
  private bool rewardDragging;
  private string statusText = "Đang tải hộp thư...";
  private float listScroll;
  private float dragStartY;
  private float dragLastY;
  private float listDragDistance;
  private bool listDragging;
  /// <summary>
  /// True only while a legacy next-page request is in flight, so its reply is merged into letters
  /// instead of replacing them.
  /// </summary>
  private bool appendingPage;
  private bool detailDragging;
  private Texture2D frameTexture;
  /// <summary>
  /// Once set by an error reply to the full-list request, lists are fetched with paged action 0 and
  /// SendAction refuses the newer actions.
  /// </summary>
  private bool legacyServer;
  /// <summary>
  /// Marks that a list request is pending, so an error reply at that point triggers the legacy
  /// fallback rather than a plain notice.
  /// </summary>
  private bool awaitingList;
  private bool hasMorePages;
  /// <summary>
  /// Blocks new taps and actions until a reply arrives; Update clears it with a notice after 12
  /// seconds measured from busySince.
  /// </summary>
  private bool busy;
  private float busySince;
  /// <summary>
  /// Result text of a bulk action, shown as the status once the reload it triggers brings in the
  /// full list.
  /// </summary>
  private string pendingStatus = "";

  public static int UnclaimedMailCount
  {
    get => MailboxPanel.unclaimedMailCount;
    private set => MailboxPanel.unclaimedMailCount = value;
  }

  /// <summary>
  /// Each reward slot takes 90 pixels including a 12 pixel gap, and the trailing gap is dropped: 5
  /// rewards give 438, which fits in the 442 wide strip, while 6 give 528 and allow 86 pixels of
  /// scroll.
  /// </summary>
  private float RewardStripWidth => Mathf.Max(0, this.rewards.Length * 90 - 12);

  private int UnreadCount
  {
    get
    {
      int count = 0;
      foreach (MailLetter letter in this.letters)
      {
        if (!letter.isRead)
          ++count;
      }
      return count;
    }
  }

  /// <summary>
  /// Counts letters that have rewards, are unclaimed and are also unread; this drives the badge on
  /// the third tab.
  /// </summary>
  private int UnclaimedRewardCount
  {
    get
    {
      int count = 0;
      foreach (MailLetter letter in this.letters)
      {
        if (letter.hasRewards && !letter.rewardsClaimed && !letter.isRead)
          ++count;
      }
      return count;
    }
  }

  /// <summary>
  /// Key for the locally stored read flag, scoped to the player; player 7 and letter 42 give
  /// "mailRead_7_42".
  /// </summary>
  private static string ReadKey(long letterId) => "mailRead_" + MailboxPanel.playerId.ToString() + "_" + letterId.ToString();

  /// <summary>
  /// Keeps only the first line of the subject and caps it at 45 characters: a 50 character line
  /// becomes its first 44 characters plus an ellipsis.
  /// </summary>
  private static string ShortSubject(MailLetter letter)
  {
    string s = letter.subject ?? "Thư quà";
    int num = s.IndexOf('\n');
    if (num >= 0)
      s = s.Substring(0, num);
    return s.Length <= 45 ? s : s.Substring(0, 44) + "…";
  }

  /// <summary>
  /// Tab 0 keeps every letter, tab 1 only unread ones, tab 2 only letters with unclaimed rewards. A
  /// new list is built on each call.
  /// </summary>
  private List<MailLetter> FilteredLetters()
  {
    List<MailLetter> letterList = new List<MailLetter>();
    foreach (MailLetter letter in this.letters)
    {
      if (this.filterTab == 0 || this.filterTab == 1 && !letter.isRead || this.filterTab == 2 && letter.hasRewards && !letter.rewardsClaimed)
        letterList.Add(letter);
    }
    return letterList;
  }

  /// <summary>
  /// Tabs are 101 pixels wide on a 106 pixel pitch, so tab 2 starts at x 284.
  /// </summary>
  private static Rect TabRect(int tab) => new Rect((float) (72 + tab * 106), 98f, 101f, 35f);

  /// <summary>
  /// Clears all static state, including the registered panel, so replies arriving later are not
  /// applied to an old panel.
  /// </summary>
  public static void Reset()
  {
    MailboxPanel.UnclaimedMailCount = 0;
    MailboxPanel.lastCountRequestTime = -60f;
    MailboxPanel.playerId = -1;
    MailboxPanel.instance = (MailboxPanel) null;
  }

  /// <summary>
  /// Asks the server for the unclaimed count at most once every 20 seconds. Switching to a
  /// different navigator id first resets the static state, so the count and read keys never mix
  /// players.
  /// </summary>
  public static void RefreshUnreadCount()
  {
    if (GameBootstrap2.Navigator == null)
      return;
    if (MailboxPanel.playerId != GameBootstrap2.Navigator.Id)
    {
      MailboxPanel.Reset();
      MailboxPanel.playerId = GameBootstrap2.Navigator.Id;
    }
    if ((double) Time.realtimeSinceStartup - (double) MailboxPanel.lastCountRequestTime < 20.0)
      return;
    MailboxPanel.lastCountRequestTime = Time.realtimeSinceStartup;
    MailboxPanel.Send(3, 0L, 0);
  }

  /// <summary>
  /// Builds one request with command code -95: the action byte, then a page int for action 0 or a
  /// letter id long for actions 1, 2, 7 and 10; other actions carry only the action byte. Flush
  /// runs in finally, whether or not sending throws.
  /// </summary>
  private static void Send(int action, long letterId, int page)
  {
    ColorBlock message = new ColorBlock((sbyte) -95);
    try
    {
      message.GetWriter().WriteSByteValue(action);
      switch (action)
      {
        case 0:
          message.GetWriter().WriteInt(page);
          break;
        case 1:
        case 2:
        case 7:
        case 10:
          message.GetWriter().WriteLong(letterId);
          break;
      }
      ServerMessenger.GetInstance().Link.SendMessage(message);
    }
    finally
    {
      message.Flush();
    }
  }

  /// <summary>
  /// SwitchToMe must run before LoadPage so that the reply finds this panel registered and active.
  /// </summary>
  public static void Open()
  {
    MailboxPanel panel = new MailboxPanel();
    panel.SwitchToMe();
    panel.LoadPage(0);
  }

  public override void SwitchToMe()
  {
    MailboxPanel.instance = this;
    GameMain.ActiveDialog = (ButtonScreen) this;
    InterfaceRenderer.ClearInput();
  }

  /// <summary>
  /// Resets the list view and selection before requesting; full-list action 9 ignores the page
  /// number, which only paged action 0 sends.
  /// </summary>
  private void LoadPage(int pageIndex)
  {
    this.appendingPage = false;
    this.listScroll = 0.0f;
    this.page = Math.Max(0, pageIndex);
    this.selectedLetter = (MailLetter) null;
    this.rewards = new MailReward[0];
    this.statusText = "Đang tải hộp thư...";
    this.busy = true;
    this.busySince = Time.realtimeSinceStartup;
    this.awaitingList = true;
    MailboxPanel.Send(this.legacyServer ? 0 : 9, 0L, this.page);
  }

  /// <summary>
  /// Clears the previous rewards at once so stale rewards are not shown while the contents request
  /// for this letter is pending.
  /// </summary>
  private void OpenLetter(MailLetter letter)
  {
    this.selectedLetter = letter;
    this.rewardScroll = this.rewardVelocity = 0.0f;
    this.rewardDragging = false;
    this.rewards = new MailReward[0];
    this.busy = true;
    this.busySince = Time.realtimeSinceStartup;
    this.statusText = "Đang tải nội dung thư...";
    MailboxPanel.Send(1, letter.letterId, 0);
  }

  /// <summary>
  /// Reads the reply opcode and then its fields in wire order, so every case must read each field
  /// even if it then discards the result. Counters are updated first; panel state changes only when
  /// the registered panel is the active dialog. Out-of-range counts throw IOException before any
  /// array is allocated.
  /// </summary>
  public static void HandleMessage(ColorBlock message)
  {
    int opcode = (int) message.GetReader().ReadSByte();
    MailboxPanel panel = MailboxPanel.instance;
    switch (opcode)
    {
      case 3:
        MailboxPanel.UnclaimedMailCount = Math.Max(0, message.GetReader().ReadInt());
        break;
      // Full mailbox reply: unread total, then up to 100 letters of id, subject, sender, claimed
      // flag and read flag.
      case 9:
        int unreadTotal = message.GetReader().ReadInt();
        int mailCount = message.GetReader().ReadShort();
        if (mailCount < 0 || mailCount > 100)
          throw new IOException("Invalid mailbox size");
        MailLetter[] mailbox = new MailLetter[mailCount];
        for (int index = 0; index < mailCount; ++index)
          mailbox[index] = new MailLetter()
          {
            letterId = message.GetReader().ReadLong(),
            subject = message.GetReader().ReadText(),
            sender = message.GetReader().ReadText(),
            rewardsClaimed = message.GetReader().ReadBool(),
            isRead = message.GetReader().ReadBool()
          };
        // An optional trailing block carries one hasRewards flag per letter; without it letters
        // keep the default of true.
        if (message.GetReader().Remaining() >= mailCount)
        {
          for (int index = 0; index < mailCount; ++index)
            mailbox[index].hasRewards = message.GetReader().ReadBool();
        }
        MailboxPanel.UnclaimedMailCount = unreadTotal;
        if (panel == null || (object) GameMain.ActiveDialog != (object) panel)
          break;
        panel.awaitingList = false;
        panel.letters = mailbox;
        panel.hasMorePages = false;
        panel.busy = false;
        // Shows the result of a bulk action that caused this reload, otherwise the default prompt,
        // and then consumes it.
        panel.statusText = panel.pendingStatus.Length > 0 ? panel.pendingStatus : "Chọn thư để xem nội dung và quà đính kèm.";
        panel.pendingStatus = "";
        panel.selectedLetter = (MailLetter) null;
        panel.rewards = new MailReward[0];
        break;
      case 5:
        // Bulk action result: the status is kept in pendingStatus for the reload and the reward
        // list is decoded by ShowClaimResult with reload set.
        string bulkResult = message.GetReader().ReadText();
        if (panel != null && (object) GameMain.ActiveDialog == (object) panel)
        {
          panel.busy = false;
          panel.pendingStatus = bulkResult;
          panel.ShowClaimResult(message, bulkResult, true);
          break;
        }
        break;
      // Legacy page reply: at most 6 letters, each with a claimed flag sent as an sbyte equal to
      // 1, and no read flag.
      case 0:
        int pageIndex = message.GetReader().ReadInt();
        int unclaimed = message.GetReader().ReadInt();
        bool hasMore = message.GetReader().ReadBool();
        int letterCount = (int) message.GetReader().ReadShort();
        if (letterCount < 0 || letterCount > 6)
          throw new IOException("Invalid reward mail list");
        MailLetter[] pageLetters = new MailLetter[letterCount];
        for (int index = 0; index < letterCount; ++index)
          pageLetters[index] = new MailLetter()
          {
            letterId = message.GetReader().ReadLong(),
            subject = message.GetReader().ReadText(),
            sender = message.GetReader().ReadText(),
            rewardsClaimed = message.GetReader().ReadSByte() == (byte) 1
          };
        MailboxPanel.UnclaimedMailCount = Math.Max(0, unclaimed);
        // A reply for a page other than the one last requested is dropped, so a slow earlier page
        // cannot overwrite a newer one.
        if (panel == null || (object) GameMain.ActiveDialog != (object) panel || pageIndex != panel.page)
          break;
        panel.awaitingList = false;
        // The legacy protocol sends no read state, so it is restored from the locally stored
        // flags.
        foreach (MailLetter letter in pageLetters)
          letter.isRead = Storage.LoadInt(MailboxPanel.ReadKey(letter.letterId)) == 1;
        // When appending, letters whose id is already in the list are skipped, so a page that
        // overlaps the previous one adds no duplicates.
        if (panel.appendingPage)
        {
          List<MailLetter> letterList = new List<MailLetter>((IEnumerable<MailLetter>) panel.letters);
          foreach (MailLetter pageLetter in pageLetters)
          {
            LetterMatcher matcher = new LetterMatcher();
            matcher.letter = pageLetter;
            if (!letterList.Exists(new Predicate<MailLetter>(matcher.MatchesLetter)))
              letterList.Add(matcher.letter);
          }
          panel.letters = letterList.ToArray();
        }
        else
          panel.letters = pageLetters;
        panel.appendingPage = false;
        panel.hasMorePages = hasMore;
        panel.busy = false;
        panel.statusText = panel.letters.Length == 0 ? "Chưa có thư quà." : "Chọn thư để xem quà và nhận.";
        break;
      // Letter contents reply: header fields, then up to 50 rewards of kind, icon, name and
      // amount.
      case 1:
        long letterId = message.GetReader().ReadLong();
        string subject = message.GetReader().ReadText();
        string sender = message.GetReader().ReadText();
        bool claimed = message.GetReader().ReadBool();
        int rewardCount = (int) message.GetReader().ReadShort();
        if (rewardCount < 0 || rewardCount > 50)
          throw new IOException("Invalid reward mail contents");
        MailReward[] letterRewards = new MailReward[rewardCount];
        for (int index = 0; index < rewardCount; ++index)
          letterRewards[index] = new MailReward()
          {
            rewardKind = (int) message.GetReader().ReadSByte(),
            iconIndex = (short) message.GetReader().ReadShort(),
            itemName = message.GetReader().ReadText(),
            amount = message.GetReader().ReadInt()
          };
        // An optional detail block must repeat the reward count and then gives template id,
        // description and stats for each reward in the same order.
        if (message.GetReader().Remaining() >= 2)
        {
          if ((int) message.GetReader().ReadShort() != rewardCount)
            throw new IOException("Invalid reward details");
          for (int index = 0; index < rewardCount; ++index)
          {
            letterRewards[index].templateId = message.GetReader().ReadInt();
            letterRewards[index].itemDescription = message.GetReader().ReadText();
            letterRewards[index].itemStats = message.GetReader().ReadText();
          }
        }
        // Rewards of kind 2 always get the fixed display name regardless of the name the server
        // sent.
        foreach (MailReward reward in letterRewards)
        {
          if (reward.rewardKind == 2)
            reward.itemName = "Kim cương";
        }
        // Applies only if the user still has this same letter selected; otherwise the decoded
        // contents are dropped.
        if (panel == null || (object) GameMain.ActiveDialog != (object) panel || panel.selectedLetter == null || panel.selectedLetter.letterId != letterId)
          break;
        panel.selectedLetter.hasRewards = rewardCount > 0;
        panel.selectedLetter.isRead = true;
        // Reading a letter is recorded locally and, on the newer protocol, also reported to the
        // server with action 10.
        Storage.SaveInt(MailboxPanel.ReadKey(letterId), 1);
        if (!panel.legacyServer)
          MailboxPanel.Send(10, letterId, 0);
        panel.selectedLetter.subject = subject;
        panel.selectedLetter.sender = sender;
        panel.selectedLetter.rewardsClaimed = claimed;
        panel.rewards = letterRewards;
        panel.busy = false;
        panel.statusText = claimed ? "Thư này đã nhận quà." : "Bấm Nhận quà để đưa quà vào túi.";
        break;
      // Claim reply for one letter: marks it claimed in the list and in the selection, then shows
      // the claimed rewards, falling back to the displayed rewards only when the claimed letter is
      // the selected one.
      case 2:
        long claimedLetterId = message.GetReader().ReadLong();
        string claimResult = message.GetReader().ReadText();
        if (panel != null && (object) GameMain.ActiveDialog == (object) panel)
        {
          panel.busy = false;
          panel.statusText = claimResult;
          foreach (MailLetter letter in panel.letters)
          {
            if (letter.letterId == claimedLetterId)
              letter.rewardsClaimed = true;
          }
          if (panel.selectedLetter != null && panel.selectedLetter.letterId == claimedLetterId)
            panel.selectedLetter.rewardsClaimed = true;
          panel.ShowClaimResult(message, claimResult, false, panel.selectedLetter != null && panel.selectedLetter.letterId == claimedLetterId ? panel.rewards : (MailReward[]) null);
          break;
        }
        break;
      // Error reply. During a pending list request on the newer protocol it switches to legacy
      // mode and retries page 0 without showing the error; otherwise it shows the text as a
      // notice.
      case 4:
        string errorText = message.GetReader().ReadText();
        if (panel != null && (object) GameMain.ActiveDialog == (object) panel)
        {
          if (panel.awaitingList && !panel.legacyServer)
          {
            panel.legacyServer = true;
            panel.LoadPage(0);
            break;
          }
          panel.awaitingList = false;
          panel.busy = false;
          panel.statusText = errorText;
          panel.ShowNotice(errorText, false);
          break;
        }
        break;
    }
  }

  /// <summary>
  /// Reads an optional trailing list of claimed rewards (up to 5000) from the same message; without
  /// it, the fallback rewards are used with currency kinds 1, 2 and 3 given fixed names. With
  /// rewards it opens RewardDialog and continues in ClaimContext.OnClaimComplete; with none it
  /// shows a notice only for text starting with "Đã nhận", or else reloads when reload is set.
  /// </summary>
  private void ShowClaimResult(ColorBlock message, string text, bool reload, MailReward[] fallbackRewards = null)
  {
    ClaimContext context = new ClaimContext();
    context.owner = this;
    context.text = text;
    context.reload = reload;
    short[] icons;
    string[] names;
    int[] amounts;
    if (message.GetReader().Remaining() >= 2)
    {
      int count = (int) message.GetReader().ReadShort();
      if (count < 0 || count > 5000)
        throw new IOException("Invalid claimed rewards");
      icons = new short[count];
      names = new string[count];
      amounts = new int[count];
      for (int index = 0; index < count; ++index)
      {
        icons[index] = (short) message.GetReader().ReadShort();
        names[index] = message.GetReader().ReadText();
        amounts[index] = message.GetReader().ReadInt();
      }
    }
    else
    {
      int length = fallbackRewards == null ? 0 : fallbackRewards.Length;
      icons = new short[length];
      names = new string[length];
      amounts = new int[length];
      for (int index = 0; index < length; ++index)
      {
        icons[index] = fallbackRewards[index].iconIndex;
        names[index] = fallbackRewards[index].rewardKind == 1 ? "Vàng" : (fallbackRewards[index].rewardKind == 2 ? "Kim cương" : (fallbackRewards[index].rewardKind == 3 ? "EXP" : fallbackRewards[index].itemName));
        amounts[index] = fallbackRewards[index].amount;
      }
    }
    bool alreadyClaimed = context.text.StartsWith("Đã nhận", StringComparison.Ordinal);
    // Text containing "chưa nhận", compared ignoring case, makes the dialog callback show the text
    // again as a notice after the reward dialog closes.
    context.incomplete = context.text.IndexOf("chưa nhận", StringComparison.OrdinalIgnoreCase) >= 0;
    if (icons.Length == 0)
    {
      if (alreadyClaimed)
        this.ShowNotice(context.text, context.reload);
      else if (context.reload)
        this.LoadPage(0);
    }
    else
      new RewardDialog(context.text, icons, names, amounts, new Action(context.OnClaimComplete)).SwitchToMe();
  }

  /// <summary>
  /// Drags are stopped first so a drag held while the popup opened does not keep scrolling the
  /// panel afterwards.
  /// </summary>
  private void ShowNotice(string text, bool reload)
  {
    this.StopDragging();
    new NoticePopup(this, text, reload).SwitchToMe();
  }

  private void StopDragging()
  {
    this.listDragging = this.rewardDragging = this.detailDragging = false;
    this.rewardVelocity = 0.0f;
  }

  private static void DrawText(string text, Rect rect, int fontSize = 16)
  {
    InterfaceRenderer.DrawLabel(text, rect, fontSize, true, TextAnchor.MiddleLeft);
  }

  /// <summary>
  /// Layers a 2 pixel drop shadow, the border colour, a fill inset by 1.5 pixels and a faint
  /// highlight line near the top.
  /// </summary>
  private static void DrawPanelBox(Rect rect, Color fill, bool highlighted = false)
  {
    InterfaceRenderer.FillRoundedRect(new Rect(rect.x, rect.y + 2f, rect.width, rect.height), new Color(0.0f, 0.0f, 0.0f, 0.35f), 7f);
    InterfaceRenderer.FillRoundedRect(rect, highlighted ? new Color(1f, 0.77f, 0.18f) : MailboxPanel.BorderColor, 7f);
    InterfaceRenderer.FillRoundedRect(new Rect(rect.x + 1.5f, rect.y + 1.5f, rect.width - 3f, rect.height - 3f), fill, 6f);
    InterfaceRenderer.FillRect(new Rect(rect.x + 8f, rect.y + 3f, rect.width - 16f, 1f), new Color(1f, 1f, 1f, 0.12f));
  }

  /// <summary>
  /// The sprite is picked from the label: delete labels use 3, "Nhận tất cả" uses 2, otherwise 1
  /// when active and 0 when not. Claim and delete labels also get a 23 pixel icon on the left,
  /// which shifts the text inset from 5 to 30 pixels.
  /// </summary>
  private static void DrawButton(string label, Rect rect, bool active = false)
  {
    MailboxGraphics.DrawSpriteAt(label == "XÓA THƯ" || label == "Xóa thư đã nhận" ? 3 : (label == "Nhận tất cả" ? 2 : (active ? 1 : 0)), rect);
    bool isClaim = label.Contains("NHẬN") || label.Contains("Nhận");
    bool isDelete = label.Contains("XÓA") || label.Contains("Xóa");
    float num = 5f;
    if (isClaim | isDelete)
    {
      Rect iconRect = InterfaceRenderer.ToScreenRect(new Rect(rect.x + 8f, (float) ((double) rect.y + ((double) rect.height - 23.0) / 2.0), 23f, 23f));
      if (isDelete)
        MailboxGraphics.DrawGiftIcon(iconRect);
      else
        MailboxGraphics.DrawToggleIcon(iconRect, label == "ĐÃ NHẬN");
      num = 30f;
    }
    InterfaceRenderer.DrawLabel(label, new Rect(rect.x + num, rect.y + 2f, rect.width - num - 5f, rect.height - 4f), (double) rect.height > 38.0 ? 18 : 15, !active, TextAnchor.MiddleCenter);
  }

  /// <summary>
  /// Shows counts above 99 as "99+".
  /// </summary>
  private static void DrawCountBadge(int count, Rect rect)
  {
    InterfaceRenderer.FillRoundedRect(new Rect(rect.x - 1f, rect.y - 1f, rect.width + 2f, rect.height + 2f), new Color(1f, 0.72f, 0.23f), 10f);
    InterfaceRenderer.FillRoundedRect(rect, new Color(0.8f, 0.035f, 0.05f), 9f);
    InterfaceRenderer.DrawLabel(count > 99 ? "99+" : count.ToString(), rect, 12, true, TextAnchor.MiddleCenter);
  }

  /// <summary>
  /// Rows sit on a 56 pixel pitch with 51 pixel rows, inside a group in screen units, so virtual
  /// values are multiplied by scale. With 10 letters the maximum scroll is 560 - 292 = 268. Rows
  /// wholly outside the group are skipped.
  /// </summary>
  private void DrawLetterList(List<MailLetter> visible)
  {
    float scale = InterfaceRenderer.GuiScale * GuiPainter.uiScale;
    float maxScroll = Mathf.Max(0.0f, (float) (visible.Count * 56) - MailboxPanel.LetterListRect.height);
    this.listScroll = Mathf.Clamp(this.listScroll, 0.0f, maxScroll);
    Rect area = InterfaceRenderer.ToScreenRect(MailboxPanel.LetterListRect);
    GUI.BeginGroup(area);
    try
    {
      GUIStyle guiStyle = new GUIStyle(GUI.skin.label);
      guiStyle.font = FontManager.GetUiFont(false);
      guiStyle.fontSize = Mathf.RoundToInt(14f * scale);
      guiStyle.normal.textColor = MailboxPanel.TextColor;
      guiStyle.padding = new RectOffset();
      guiStyle.richText = false;
      guiStyle.clipping = TextClipping.Clip;
      for (int index = 0; index < visible.Count; ++index)
      {
        float rowY = ((float) (index * 56) - this.listScroll) * scale;
        if ((double) rowY + 51.0 * (double) scale >= 0.0 && (double) rowY <= (double) area.height)
        {
          MailLetter letter = visible[index];
          Rect rowRect = new Rect(0.0f, rowY, area.width - 9f * scale, 51f * scale);
          MailboxGraphics.DrawSprite(this.selectedLetter == letter ? 5 : 4, rowRect);
          MailboxGraphics.DrawMailState(new Rect(9f * scale, rowY + 12f * scale, 34f * scale, 27f * scale), letter.isRead);
          if (!letter.isRead)
            MailboxGraphics.DrawBadgeCircle(new Rect(33f * scale, rowY + 6f * scale, 11f * scale, 11f * scale));
          guiStyle.fontSize = Mathf.RoundToInt(14f * scale);
          GUI.Label(new Rect(53f * scale, rowY + 5f * scale, 140f * scale, 20f * scale), "ADMIN", guiStyle);
          guiStyle.fontSize = Mathf.RoundToInt(10f * scale);
          GUI.Label(new Rect(217f * scale, rowY + 6f * scale, 86f * scale, 16f * scale), letter.sender == null ? "" : letter.sender.Split(' ')[0], guiStyle);
          guiStyle.fontSize = Mathf.RoundToInt(13f * scale);
          GUI.Label(new Rect(53f * scale, rowY + 25f * scale, 213f * scale, 21f * scale), MailboxPanel.ShortSubject(letter), guiStyle);
          if (letter.hasRewards)
            MailboxGraphics.DrawToggleIcon(new Rect(277f * scale, rowY + 20f * scale, 25f * scale, 25f * scale), letter.rewardsClaimed);
        }
      }
      if (visible.Count == 0)
      {
        guiStyle.alignment = TextAnchor.MiddleCenter;
        GUI.Label(new Rect(0.0f, 0.0f, area.width, area.height), "Không có thư trong mục này.", guiStyle);
      }
    }
    finally
    {
      GUI.EndGroup();
    }
    // The scrollbar appears only when the rows exceed the list height; its thumb keeps at least 24
    // pixels and moves in proportion to listScroll over maxScroll.
    if ((double) maxScroll <= 0.0)
      return;
    Rect rect = new Rect(MailboxPanel.LetterListRect.xMax - 4f, MailboxPanel.LetterListRect.y + 3f, 3f, MailboxPanel.LetterListRect.height - 6f);
    InterfaceRenderer.FillRect(rect, new Color(0.01f, 0.04f, 0.08f));
    float height = Mathf.Max(24f, rect.height * MailboxPanel.LetterListRect.height / (float) (visible.Count * 56));
    InterfaceRenderer.FillRoundedRect(new Rect(rect.x - 1f, rect.y + (rect.height - height) * this.listScroll / maxScroll, 5f, height), MailboxPanel.BorderColor, 2f);
  }

  /// <summary>
  /// Slot position in virtual space: a strip narrower than 442 pixels is centred, so 5 rewards
  /// start 2 pixels in, and the scroll offset is then subtracted. Update uses the same rect for tap
  /// hit tests.
  /// </summary>
  private Rect RewardSlotRect(int index)
  {
    return new Rect(MailboxPanel.RewardStripRect.x + Mathf.Max(0.0f, (float) (((double) MailboxPanel.RewardStripRect.width - (double) this.RewardStripWidth) / 2.0)) + (float) (index * 90) - this.rewardScroll, 303f, 78f, 72f);
  }

  /// <summary>
  /// Slot rects are converted to group-local screen units by subtracting the strip origin and
  /// scaling; slots outside the group width are skipped. The two filled bars after the group cover
  /// the strip's left and right edges.
  /// </summary>
  private void DrawRewards()
  {
    float scale = InterfaceRenderer.GuiScale * GuiPainter.uiScale;
    Rect area = InterfaceRenderer.ToScreenRect(MailboxPanel.RewardStripRect);
    GUI.BeginGroup(area);
    try
    {
      GUIStyle guiStyle = new GUIStyle(GUI.skin.label);
      guiStyle.font = FontManager.GetUiFont(false);
      guiStyle.normal.textColor = MailboxPanel.TextColor;
      guiStyle.alignment = TextAnchor.MiddleCenter;
      guiStyle.padding = new RectOffset();
      guiStyle.richText = false;
      guiStyle.clipping = TextClipping.Clip;
      for (int index = 0; index < this.rewards.Length; ++index)
      {
        MailReward reward = this.rewards[index];
        Rect rect = this.RewardSlotRect(index);
        Rect slot = new Rect((rect.x - MailboxPanel.RewardStripRect.x) * scale, (rect.y - MailboxPanel.RewardStripRect.y) * scale, rect.width * scale, rect.height * scale);
        if ((double) slot.xMax >= 0.0 && (double) slot.x <= (double) area.width)
        {
          MailboxGraphics.DrawSprite(reward.rewardKind == 1 ? 6 : (reward.rewardKind == 2 ? 8 : (reward.rewardKind == 3 ? 7 : 9)), slot);
          Rect iconRect = new Rect(slot.center.x - 19f * scale, slot.y + 5f * scale, 38f * scale, 38f * scale);
          // Level glow and sparkles apply only to item rewards of kind 0; every other kind passes
          // level 0.
          int level = reward.rewardKind == 0 ? LevelStyle.ParseLevelSuffix(reward.iconIndex, reward.itemName) : 0;
          LevelStyle.DrawGlowOutline(iconRect, level);
          // A negative icon index draws the currency icon for the reward kind instead of an item
          // sprite.
          if ((int) reward.iconIndex >= 0)
            MailboxPanel.DrawItemIcon((int) reward.iconIndex, iconRect);
          else
            MailboxGraphics.DrawCurrencyIcon(reward.rewardKind, iconRect);
          LevelStyle.DrawSparkles(iconRect, level);
          guiStyle.normal.textColor = MailboxPanel.TextColor;
          guiStyle.fontSize = Mathf.RoundToInt(16f * scale);
          // Kinds 1 and 2 use CurrencyFormat, items get a "×" prefix and any other kind shows the
          // amount with thousands grouping only.
          string amountText = reward.rewardKind == 1 || reward.rewardKind == 2 ? CurrencyFormat.FormatNumber(reward.amount, reward.rewardKind == 1) : (reward.rewardKind == 0 ? "×" : "") + reward.amount.ToString("N0");
          GUI.Label(new Rect(slot.x + 3f * scale, slot.yMax - 22f * scale, slot.width - 6f * scale, 21f * scale), amountText, guiStyle);
          guiStyle.fontSize = Mathf.RoundToInt(10f * scale);
          guiStyle.normal.textColor = LevelStyle.PulseColor(level, MailboxPanel.TextColor);
          Rect position = new Rect(slot.x - 5f * scale, slot.yMax + 3f * scale, slot.width + 10f * scale, 15f * scale);
          if (level > 0)
            LevelStyle.DrawShadowedLabel(position, new GUIContent(reward.itemName), guiStyle);
          else
            GUI.Label(position, reward.itemName, guiStyle);
        }
      }
    }
    finally
    {
      GUI.EndGroup();
    }
    InterfaceRenderer.FillRect(new Rect(MailboxPanel.RewardStripRect.x - 2f, MailboxPanel.RewardStripRect.y, 2f, MailboxPanel.RewardStripRect.height), new Color(0.02f, 0.08f, 0.15f));
    InterfaceRenderer.FillRect(new Rect(MailboxPanel.RewardStripRect.xMax, MailboxPanel.RewardStripRect.y, 2f, MailboxPanel.RewardStripRect.height), new Color(0.02f, 0.08f, 0.15f));
  }

  /// <summary>
  /// Prefers an atlas entry whose table row holds texture index, x, y, width and height, scaled by
  /// uiScale. Otherwise it uses the icon's own texture, and if that slot is not loaded yet it
  /// requests loading and draws nothing this frame. The chosen region is then trimmed, fitted into
  /// the target keeping its aspect ratio and centred: a 40x20 region in a 38x38 target scales by
  /// 0.95 to 38x19.
  /// </summary>
  private static void DrawItemIcon(int iconIndex, Rect target)
  {
    if (iconIndex < 0 || iconIndex >= SpriteCache.Slots.Length)
      return;
    Texture2 texture = (Texture2) null;
    Rect rect;
    rect = new Rect();
    if (SpriteCache.BigTextures != null && SpriteCache.Table != null && iconIndex < SpriteCache.Table.Length)
    {
      int[] entry = SpriteCache.Table[iconIndex];
      if (entry != null && entry[0] >= 0 && entry[0] < SpriteCache.BigTextures.Length)
      {
        texture = SpriteCache.BigTextures[entry[0]];
        if (texture != null && (UnityEngine.Object) texture.Texture != (UnityEngine.Object) null)
          rect = new Rect((float) ((double) entry[1] * (double) GuiPainter.uiScale), (float) ((double) entry[2] * (double) GuiPainter.uiScale), (float) ((double) entry[3] * (double) GuiPainter.uiScale), (float) ((double) entry[4] * (double) GuiPainter.uiScale));
      }
    }
    if (texture == null || (UnityEngine.Object) texture.Texture == (UnityEngine.Object) null)
    {
      SpriteSlot slot = SpriteCache.Slots[iconIndex];
      if (slot == null)
      {
        SpriteCache.EnsureLoaded(iconIndex);
        return;
      }
      texture = slot.Texture;
      if (texture == null || (UnityEngine.Object) texture.Texture == (UnityEngine.Object) null)
        return;
      rect = new Rect(0.0f, 0.0f, (float) texture.Texture.width, (float) texture.Texture.height);
    }
    // TrimBorder is given the region in unscaled units; when it returns a texture, that whole
    // texture replaces the region.
    Texture2 trimmed = TextureTrimmer.TrimBorder(texture, Mathf.RoundToInt(rect.x / GuiPainter.uiScale), Mathf.RoundToInt(rect.y / GuiPainter.uiScale), Mathf.RoundToInt(rect.width / GuiPainter.uiScale), Mathf.RoundToInt(rect.height / GuiPainter.uiScale));
    if (trimmed != null)
    {
      texture = trimmed;
      rect = new Rect(0.0f, 0.0f, (float) texture.Texture.width, (float) texture.Texture.height);
    }
    double num = (double) Mathf.Min(target.width / rect.width, target.height / rect.height);
    // The vertical texture coordinate is flipped as 1 - yMax/height because texture coordinates in
    // Unity start at the bottom edge.
    GUI.DrawTextureWithTexCoords(new Rect((float) ((double) target.center.x - (double) rect.width * num / 2.0), (float) ((double) target.center.y - (double) rect.height * num / 2.0), (float) ((double) rect.width * num), (float) ((double) rect.height * num)), (Texture) texture.Texture, new Rect(rect.x / (float) texture.Texture.width, (float) (1.0 - (double) rect.yMax / (double) texture.Texture.height), rect.width / (float) texture.Texture.width, rect.height / (float) texture.Texture.height), true);
  }

  /// <summary>
  /// Currency rewards show only the exact amount with vi-VN grouping. Items are found by template
  /// id, or else by a unique registry entry whose Title equals the reward name and whose Width
  /// equals the icon index. A second match cancels the search so no item is shown.
  /// </summary>
  private string DescribeReward(MailReward reward)
  {
    string str = reward.amount.ToString("N0", (IFormatProvider) CultureInfo.GetCultureInfo("vi-VN"));
    if (reward.rewardKind != 0)
      return reward.itemName + "\nSố lượng chính xác: " + str + "\n\nQuà được cộng khi bạn bấm Nhận quà của thư.";
    ItemInfo item = reward.templateId >= 0 ? ItemRegistry.Find(reward.templateId.ToString()) : (ItemInfo) null;
    if (item == null)
    {
      foreach (DictionaryEntry dictionaryEntry in ItemRegistry.Store.loj)
      {
        if (dictionaryEntry.Value is ItemInfo candidate && candidate.Title == reward.itemName && (int) candidate.Width == (int) reward.iconIndex)
        {
          if (item != null)
          {
            item = (ItemInfo) null;
            break;
          }
          item = candidate;
        }
      }
    }
    // A description sent by the server wins over the registry description.
    string description = reward.itemDescription ?? (item == null ? "Thông tin chi tiết chưa có trên client hiện tại." : item.Description);
    string str1 = reward.itemName + "\nSố lượng: " + str;
    if (item != null)
      str1 = str1 + "\nCấp độ yêu cầu: " + item.Stack.ToString() + " • Bậc trang bị: " + item.Tier.ToString();
    string str2 = str1 + "\n\n" + description;
    if (!string.IsNullOrWhiteSpace(reward.itemStats))
      str2 = str2 + "\n\nChỉ số:\n" + reward.itemStats;
    return str2;
  }

  /// <summary>
  /// Drawn last in Draw so it covers the panel. The text height is measured each frame to clamp
  /// detailScroll, and the label is offset by the scroll inside a clipping group.
  /// </summary>
  private void DrawRewardDetails()
  {
    if (this.inspectedReward == null)
      return;
    InterfaceRenderer.DrawScreenDim();
    MailboxGraphics.DrawSpriteAt(11, new Rect(260f, 125f, 440f, 290f));
    MailboxPanel.DrawText(this.inspectedReward.itemName, new Rect(280f, 141f, 353f, 31f), 21);
    MailboxPanel.DrawButton("X", new Rect(649f, 140f, 31f, 29f));
    Rect position = new Rect(281f, 182f, 396f, 212f);
    string text = GemTextNormalizer.ReplaceGemWithDiamond(this.DescribeReward(this.inspectedReward));
    float num = InterfaceRenderer.MeasureTextHeight(text, position.width, 16);
    this.detailScroll = Mathf.Clamp(this.detailScroll, 0.0f, Mathf.Max(0.0f, num - position.height));
    Rect area = InterfaceRenderer.ToScreenRect(position);
    GUI.BeginGroup(area);
    try
    {
      GUIStyle guiStyle = new GUIStyle(GUI.skin.label);
      guiStyle.font = FontManager.GetUiFont(false);
      guiStyle.fontSize = Mathf.RoundToInt(16f * InterfaceRenderer.GuiScale * GuiPainter.uiScale);
      guiStyle.wordWrap = true;
      guiStyle.normal.textColor = MailboxPanel.TextColor;
      guiStyle.richText = false;
      GUI.Label(new Rect(0.0f, -this.detailScroll * InterfaceRenderer.GuiScale * GuiPainter.uiScale, area.width, Mathf.Max(area.height, num * InterfaceRenderer.GuiScale * GuiPainter.uiScale)), text, guiStyle);
    }
    finally
    {
      GUI.EndGroup();
    }
  }

  public override void Draw(GuiPainter painter)
  {
    InterfaceRenderer.BeginFrame(painter);
    InterfaceRenderer.DrawScreenDim();
    // The frame texture is loaded on first draw; while it stays missing, a load is tried again
    // each frame and a nine-slice frame is drawn instead.
    if ((UnityEngine.Object) this.frameTexture == (UnityEngine.Object) null)
      this.frameTexture = AssetLoader.Load<Texture2D>("res/gui/mailbox/frame");
    if ((UnityEngine.Object) this.frameTexture != (UnityEngine.Object) null)
      GUI.DrawTextureWithTexCoords(InterfaceRenderer.ToScreenRect(new Rect(0.0f, 0.0f, 960f, 540f)), (Texture) this.frameTexture, new Rect(0.0f, 0.0f, 1f, 1f), true);
    else
      InterfaceRenderer.DrawNineSlice(new Rect(15f, 12f, 930f, 508f), 1, 18f, false);
    MailboxGraphics.DrawTitle(new Rect(376f, 8f, 208f, 53f));
    MailboxPanel.DrawButton("", MailboxPanel.CloseButtonRect);
    MailboxPanel.DrawButton("", MailboxPanel.HelpButtonRect);
    MailboxPanel.DrawText(this.letters.Length.ToString() + " thư • " + this.UnreadCount.ToString() + " chưa đọc", new Rect(665f, 42f, 126f, 23f), 14);
    string[] tabLabels = new string[3]{ "Tất cả", "Chưa đọc", "Có quà" };
    for (int index = 0; index < 3; ++index)
    {
      MailboxPanel.DrawButton(tabLabels[index], MailboxPanel.TabRect(index), this.filterTab == index);
      int num = index == 2 ? this.UnclaimedRewardCount : this.UnreadCount;
      if (num > 0)
        MailboxPanel.DrawCountBadge(num, new Rect(MailboxPanel.TabRect(index).xMax - 11f, MailboxPanel.TabRect(index).y - 7f, 21f, 19f));
    }
    List<MailLetter> visible = this.FilteredLetters();
    this.DrawLetterList(visible);
    if (this.selectedLetter != null)
    {
      InterfaceRenderer.DrawLabel(MailboxPanel.ShortSubject(this.selectedLetter), new Rect(414f, 98f, 492f, 40f), 23, true, TextAnchor.MiddleCenter);
      MailboxPanel.DrawText("Người gửi: Admin", new Rect(424f, 147f, 222f, 25f), 16);
      MailboxPanel.DrawText(this.selectedLetter.rewardsClaimed ? "Đã nhận quà" : "Chưa nhận quà", new Rect(721f, 147f, 174f, 25f), 14);
      MailboxGraphics.DrawSpriteAt(11, new Rect(426f, 179f, 460f, 72f));
      MailboxPanel.DrawText(this.selectedLetter.subject, new Rect(439f, 188f, 434f, 54f), 16);
      MailboxGraphics.DrawSpriteAt(10, new Rect(568f, 256f, 184f, 43f));
      InterfaceRenderer.DrawLabel("QUÀ ĐÍNH KÈM", new Rect(584f, 264f, 152f, 25f), 16, true, TextAnchor.MiddleCenter);
      // Clamped before drawing because the reward count can change between frames after a contents
      // reply.
      this.rewardScroll = Mathf.Clamp(this.rewardScroll, 0.0f, Mathf.Max(0.0f, this.RewardStripWidth - MailboxPanel.RewardStripRect.width));
      this.DrawRewards();
      if ((double) this.RewardStripWidth > (double) MailboxPanel.RewardStripRect.width)
      {
        Rect rect = new Rect(MailboxPanel.RewardStripRect.x + 4f, MailboxPanel.RewardStripRect.yMax + 1f, MailboxPanel.RewardStripRect.width - 8f, 3f);
        float width = Mathf.Max(28f, rect.width * MailboxPanel.RewardStripRect.width / this.RewardStripWidth);
        InterfaceRenderer.FillRect(rect, new Color(0.01f, 0.04f, 0.08f));
        InterfaceRenderer.FillRoundedRect(new Rect(rect.x + (rect.width - width) * this.rewardScroll / (this.RewardStripWidth - MailboxPanel.RewardStripRect.width), rect.y, width, 3f), MailboxPanel.BorderColor, 1.5f);
      }
      // The claim button is active only when nothing is pending and the letter is not yet claimed.
      MailboxPanel.DrawButton(this.busy ? "Đang xử lý…" : (this.selectedLetter.rewardsClaimed ? "ĐÃ NHẬN" : "NHẬN QUÀ"), MailboxPanel.ClaimButtonRect, !this.busy && !this.selectedLetter.rewardsClaimed);
      MailboxPanel.DrawButton("", MailboxPanel.DeleteButtonRect);
    }
    else
      InterfaceRenderer.DrawLabel("Chọn một thư bên trái để xem quà.", new Rect(410f, 84f, 505f, 368f), 16, true, TextAnchor.MiddleCenter);
    MailboxPanel.DrawButton("", MailboxPanel.LeftActionButtonRect);
    MailboxPanel.DrawButton("", MailboxPanel.MiddleActionButtonRect);
    MailboxPanel.DrawButton("", MailboxPanel.ClaimAllButtonRect, true);
    if (MailboxPanel.UnclaimedMailCount > 0)
      MailboxPanel.DrawCountBadge(MailboxPanel.UnclaimedMailCount, new Rect(MailboxPanel.ClaimAllButtonRect.xMax - 10f, MailboxPanel.ClaimAllButtonRect.y - 7f, 21f, 19f));
    MailboxPanel.DrawText(this.statusText, new Rect(425f, 466f, 273f, 38f), 12);
    this.DrawRewardDetails();
  }

  /// <summary>
  /// Actions sent through here need the newer protocol; in legacy mode they only show a status
  /// message and nothing is sent.
  /// </summary>
  private void SendAction(int action, long letterId = 0L)
  {
    if (this.legacyServer)
    {
      this.statusText = "Chức năng này cần server cập nhật source hộp thư mới.";
    }
    else
    {
      this.busy = true;
      this.busySince = Time.realtimeSinceStartup;
      this.statusText = "Đang xử lý…";
      MailboxPanel.Send(action, letterId, 0);
    }
  }

  /// <summary>
  /// Handles input in priority order: the reward detail overlay, the busy timeout, closing, help,
  /// reward strip inertia and drag, the letter list, legacy paging, tabs and action buttons. Touch
  /// state is reset only once the pointer is up, so a press held across frames keeps its state.
  /// </summary>
  public override void Update()
  {
    InterfaceRenderer.UpdateScale(1f);
    // While reward details are open, only its scrolling and closing are handled and the panel
    // below gets no input.
    if (this.inspectedReward != null)
    {
      if ((double) Input.mouseScrollDelta.y != 0.0)
        this.detailScroll = Mathf.Max(0.0f, this.detailScroll - Input.mouseScrollDelta.y * 25f);
      if (GameMain.KeyPressed[13] || Input.GetKeyDown(KeyCode.Escape) || InterfaceRenderer.IsMouseOver(new Rect(649f, 140f, 31f, 29f)))
        this.inspectedReward = (MailReward) null;
      if (GameMain.IsTouched)
      {
        this.detailDragging = true;
        this.dragLastY = InterfaceRenderer.VirtualMousePosition.y;
        GameMain.IsTouched = false;
      }
      if (this.detailDragging && GameMain.IsPointerDown)
      {
        double y = (double) this.dragLastY;
        Vector2 mouse = InterfaceRenderer.VirtualMousePosition;
        double num = (double) mouse.y;
        float delta = (float) (y - num);
        this.detailScroll = Mathf.Max(0.0f, this.detailScroll + delta);
        mouse = InterfaceRenderer.VirtualMousePosition;
        this.dragLastY = mouse.y;
      }
      if (GameMain.IsPointerReleased)
        this.detailDragging = false;
      GameMain.ClearKeyState();
      if (GameMain.IsPointerDown)
        return;
      GameMain.ResetTouchState();
    }
    else
    {
      // After 12 seconds without a reply the busy state is dropped and a notice is shown, so the
      // panel never stays locked.
      if (this.busy && (double) Time.realtimeSinceStartup - (double) this.busySince > 12.0)
      {
        this.busy = false;
        this.awaitingList = false;
        this.statusText = "Chưa có phản hồi. Đóng và mở lại hộp thư để kiểm tra kết quả nhận quà.";
        this.ShowNotice(this.statusText, false);
      }
      else
      {
        // Closing clears the registered instance, so later replies update only the static
        // counters.
        if (GameMain.KeyPressed[13] || Input.GetKeyDown(KeyCode.Escape) || InterfaceRenderer.IsMouseOver(MailboxPanel.CloseButtonRect))
        {
          MailboxPanel.instance = (MailboxPanel) null;
          GameMain.ClearDialog();
          InterfaceRenderer.ClearInput();
          return;
        }
        if (InterfaceRenderer.IsMouseOver(MailboxPanel.HelpButtonRect))
        {
          this.statusText = "Chọn thư → xem quà → Nhận quà. Chỉ xóa được thư đã nhận; túi đầy vẫn giữ quà.";
          InterfaceRenderer.ClearInput();
        }
        else
        {
          Vector2 mouse = InterfaceRenderer.VirtualMousePosition;
          float maxRewardScroll = Mathf.Max(0.0f, this.RewardStripWidth - MailboxPanel.RewardStripRect.width);
          float deltaTime = Mathf.Clamp(Time.unscaledDeltaTime, 0.005f, 0.05f);
          // Inertia: the scroll moves by velocity times the frame time (clamped to 0.005–0.05 s),
          // decays by exp(-8·dt), stops at once when the clamp hits an edge and snaps to zero
          // below 3 px/s.
          if (!this.rewardDragging)
          {
            float target = this.rewardScroll + this.rewardVelocity * deltaTime;
            this.rewardScroll = Mathf.Clamp(target, 0.0f, maxRewardScroll);
            this.rewardVelocity = (double) Mathf.Abs(target - this.rewardScroll) > 0.00999999977648258 ? 0.0f : this.rewardVelocity * Mathf.Exp(-8f * deltaTime);
            if ((double) Mathf.Abs(this.rewardVelocity) < 3.0)
              this.rewardVelocity = 0.0f;
          }
          if (MailboxPanel.RewardStripRect.Contains(mouse) && (double) Input.mouseScrollDelta.y != 0.0)
            this.rewardVelocity -= Input.mouseScrollDelta.y * 180f;
          if (GameMain.IsTouched && MailboxPanel.RewardStripRect.Contains(mouse))
          {
            this.rewardDragging = true;
            this.rewardVelocity = 0.0f;
            this.rewardDragLastX = mouse.x;
            this.rewardDragDistance = 0.0f;
            GameMain.IsTouched = false;
          }
          if (this.rewardDragging && GameMain.IsPointerDown)
          {
            float f = this.rewardDragLastX - mouse.x;
            this.rewardDragDistance += Mathf.Abs(f);
            this.rewardDragLastX = mouse.x;
            this.rewardScroll = Mathf.Clamp(this.rewardScroll + f, 0.0f, maxRewardScroll);
            // Velocity tracks the drag speed smoothed by a 0.6 lerp, so releasing after a fast
            // drag keeps the strip moving.
            this.rewardVelocity = Mathf.Lerp(this.rewardVelocity, f / deltaTime, 0.6f);
          }
          // Releasing a reward drag ends input handling for this frame, so the letter list and
          // buttons do not also react to the same release.
          if (this.rewardDragging && GameMain.IsPointerReleased)
          {
            this.rewardDragging = false;
            if ((double) this.rewardDragDistance < 6.0)
              this.rewardVelocity = 0.0f;
            // A tap on a slot opens the reward detail overlay for that reward, but not while a
            // request is pending.
            if ((double) this.rewardDragDistance < 6.0 && MailboxPanel.RewardStripRect.Contains(mouse) && !this.busy)
            {
              for (int index = 0; index < this.rewards.Length; ++index)
              {
                if (this.RewardSlotRect(index).Contains(mouse))
                {
                  this.inspectedReward = this.rewards[index];
                  this.detailScroll = 0.0f;
                  break;
                }
              }
            }
            InterfaceRenderer.ClearInput();
          }
          else
          {
            List<MailLetter> visible = this.FilteredLetters();
            float maxListScroll = Mathf.Max(0.0f, (float) (visible.Count * 56) - MailboxPanel.LetterListRect.height);
            if (MailboxPanel.LetterListRect.Contains(mouse) && (double) Input.mouseScrollDelta.y != 0.0)
              this.listScroll = Mathf.Clamp(this.listScroll - Input.mouseScrollDelta.y * 30f, 0.0f, maxListScroll);
            if (GameMain.IsTouched && MailboxPanel.LetterListRect.Contains(mouse))
            {
              this.listDragging = true;
              this.dragLastY = this.dragStartY = mouse.y;
              this.listDragDistance = 0.0f;
              GameMain.IsTouched = false;
            }
            if (this.listDragging && GameMain.IsPointerDown)
            {
              float delta = this.dragLastY - mouse.y;
              this.listDragDistance += Mathf.Abs(delta);
              this.dragLastY = mouse.y;
              this.listScroll = Mathf.Clamp(this.listScroll + delta, 0.0f, maxListScroll);
            }
            if (this.listDragging && GameMain.IsPointerReleased)
            {
              this.listDragging = false;
              if ((double) this.listDragDistance < 6.0 && MailboxPanel.LetterListRect.Contains(mouse) && !this.busy)
              {
                // Maps the tap to a row on the 56 pixel pitch: with no scroll, a tap 120 pixels
                // below the list top gives row 2. The gap between rows rounds into the row above.
                int index = Mathf.FloorToInt((mouse.y - MailboxPanel.LetterListRect.y + this.listScroll) / 56f);
                if (index >= 0 && index < visible.Count)
                  this.OpenLetter(visible[index]);
              }
              InterfaceRenderer.ClearInput();
            }
            else
            {
              // Legacy paging only: scrolling to within 30 pixels of the bottom requests the next
              // page while more pages exist; appendingPage makes the reply merge into the list.
              if (this.legacyServer && this.hasMorePages && !this.busy && (double) this.listScroll >= (double) maxListScroll - 30.0)
              {
                this.appendingPage = true;
                ++this.page;
                this.awaitingList = this.busy = true;
                this.busySince = Time.realtimeSinceStartup;
                MailboxPanel.Send(0, 0L, this.page);
              }
              if (!this.busy)
              {
                bool tabChanged = false;
                for (int tab = 0; tab < 3; ++tab)
                {
                  // Selecting a tab clears the selection and rewards and skips the action buttons
                  // for this frame.
                  if (InterfaceRenderer.IsDraggingWithin(MailboxPanel.TabRect(tab)))
                  {
                    this.filterTab = tab;
                    this.listScroll = 0.0f;
                    this.selectedLetter = (MailLetter) null;
                    this.rewards = new MailReward[0];
                    tabChanged = true;
                    break;
                  }
                }
                this.FilteredLetters();
                if (!tabChanged)
                {
                  if (InterfaceRenderer.IsMouseOver(MailboxPanel.LeftActionButtonRect))
                    this.SendAction(5);
                  else if (InterfaceRenderer.IsMouseOver(MailboxPanel.MiddleActionButtonRect))
                    this.SendAction(6);
                  else if (InterfaceRenderer.IsMouseOver(MailboxPanel.ClaimAllButtonRect))
                    this.SendAction(8);
                  else if (InterfaceRenderer.IsMouseOver(MailboxPanel.DeleteButtonRect) && this.selectedLetter != null)
                  {
                    // Deleting needs the rewards to be claimed first; otherwise only a notice is
                    // shown.
                    if (!this.selectedLetter.rewardsClaimed)
                    {
                      this.statusText = "Hãy nhận quà trước khi xóa thư.";
                      this.ShowNotice(this.statusText, false);
                    }
                    else
                      this.SendAction(7, this.selectedLetter.letterId);
                  }
                  else if (InterfaceRenderer.IsMouseOver(MailboxPanel.ClaimButtonRect) && this.selectedLetter != null && !this.selectedLetter.rewardsClaimed)
                  {
                    // Claiming sends action 2 directly rather than through SendAction, so it is
                    // also available in legacy mode.
                    this.busy = true;
                    this.busySince = Time.realtimeSinceStartup;
                    this.statusText = "Đang nhận quà…";
                    MailboxPanel.Send(2, this.selectedLetter.letterId, 0);
                  }
                }
              }
              GameMain.ClearKeyState();
              if (this.listDragging || this.rewardDragging || GameMain.IsPointerDown)
                return;
              GameMain.ResetTouchState();
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// hasRewards defaults to true, so letters from replies that do not carry the flag show a reward
  /// icon until their contents are loaded.
  /// </summary>
  private sealed class MailLetter
  {
    public long letterId;
    public string subject;
    public string sender;
    public bool rewardsClaimed;
    public bool isRead;
    public bool hasRewards = true;
  }

  private sealed class MailReward
  {
    public int rewardKind;
    public int amount;
    public short iconIndex;
    public string itemName;
    public string itemDescription;
    public string itemStats;
    /// <summary>
    /// -1 means no template id was sent, which makes DescribeReward fall back to matching by name
    /// and icon.
    /// </summary>
    public int templateId = -1;
  }

  /// <summary>
  /// Modal notice over the panel; closing it returns to the panel and can reload the first page.
  /// </summary>
  private sealed class NoticePopup : ButtonScreen
  {
    private readonly MailboxPanel owner;
    private readonly string message;
    private readonly bool reloadOnClose;
    private static readonly Rect TextRect = new Rect(222f, 203f, 516f, 133f);
    private static readonly Rect OkButtonRect = new Rect(395f, 359f, 170f, 43f);
    private float scroll;
    private float dragLastY;
    private float maxScroll;
    private bool dragging;

    public NoticePopup(MailboxPanel owner, string message, bool reloadOnClose)
    {
      this.owner = owner;
      this.message = message;
      this.reloadOnClose = reloadOnClose;
    }

    public override void SwitchToMe()
    {
      GameMain.ActiveDialog = (ButtonScreen) this;
      InterfaceRenderer.ClearInput();
    }

    /// <summary>
    /// Draws the panel underneath first, then the notice. The message height is measured each frame
    /// so the scroll range follows the text, and the text is clipped to TextRect.
    /// </summary>
    public override void Draw(GuiPainter painter)
    {
      this.owner.Draw(painter);
      InterfaceRenderer.BeginFrame(painter);
      InterfaceRenderer.DrawScreenDim();
      InterfaceRenderer.DrawNineSlice(new Rect(190f, 135f, 580f, 285f), 1, 16f, false);
      InterfaceRenderer.DrawLabel("THÔNG BÁO", new Rect(220f, 153f, 520f, 39f), 29, true, TextAnchor.MiddleCenter);
      float contentHeight = Mathf.Max(NoticePopup.TextRect.height, InterfaceRenderer.MeasureTextHeight(this.message, NoticePopup.TextRect.width - 12f, 23) + 8f);
      this.maxScroll = Mathf.Max(0.0f, contentHeight - NoticePopup.TextRect.height);
      this.scroll = Mathf.Clamp(this.scroll, 0.0f, this.maxScroll);
      ItemRenderer.BeginClipRect(NoticePopup.TextRect);
      try
      {
        InterfaceRenderer.DrawLabel(this.message, new Rect(NoticePopup.TextRect.x, NoticePopup.TextRect.y - this.scroll, NoticePopup.TextRect.width - 12f, contentHeight), 23, true, TextAnchor.UpperLeft);
      }
      finally
      {
        ItemRenderer.EndClipRect();
      }
      if ((double) this.maxScroll > 0.0)
        InterfaceRenderer.FillRoundedRect(new Rect(NoticePopup.TextRect.xMax - 4f, (float) ((double) NoticePopup.TextRect.y + ((double) NoticePopup.TextRect.height - (double) Mathf.Max(22f, NoticePopup.TextRect.height * NoticePopup.TextRect.height / contentHeight)) * (double) this.scroll / (double) this.maxScroll), 4f, Mathf.Max(22f, NoticePopup.TextRect.height * NoticePopup.TextRect.height / contentHeight)), new Color(1f, 0.78f, 0.35f), 2f);
      InterfaceRenderer.DrawButtonLabel("OK", NoticePopup.OkButtonRect, true);
    }

    public override void Update()
    {
      InterfaceRenderer.UpdateScale(1f);
      // Any of the listed keys or the OK button closes the notice; owner.SwitchToMe must come
      // before LoadPage so the reload reply is applied to the owner.
      if (GameMain.KeyPressed[5] || GameMain.KeyPressed[13] || Input.GetKeyDown(KeyCode.Escape) || InterfaceRenderer.IsMouseOver(NoticePopup.OkButtonRect))
      {
        this.owner.SwitchToMe();
        if (this.reloadOnClose)
          this.owner.LoadPage(0);
        InterfaceRenderer.ClearInput();
      }
      else
      {
        Vector2 mouse;
        if (NoticePopup.TextRect.Contains(InterfaceRenderer.VirtualMousePosition) && (double) Input.mouseScrollDelta.y != 0.0)
        {
          float wheel = Input.mouseScrollDelta.y * 35f;
          float max = this.maxScroll;
          this.scroll = Mathf.Clamp(this.scroll - wheel, 0.0f, max);
        }
        if (GameMain.IsTouched)
        {
          mouse = InterfaceRenderer.VirtualMousePosition;
          if (NoticePopup.TextRect.Contains(mouse))
          {
            this.dragging = true;
            this.dragLastY = InterfaceRenderer.VirtualMousePosition.y;
            GameMain.IsTouched = false;
          }
        }
        if (this.dragging)
        {
          // The drag also updates on the release frame, so the last movement is kept before
          // dragging stops.
          if (GameMain.IsPointerDown || GameMain.IsPointerReleased)
          {
            mouse = InterfaceRenderer.VirtualMousePosition;
            float delta = this.dragLastY - mouse.y;
            mouse = InterfaceRenderer.VirtualMousePosition;
            this.dragLastY = mouse.y;
            float max = this.maxScroll;
            this.scroll = Mathf.Clamp(this.scroll + delta, 0.0f, max);
          }
        }
        if (GameMain.IsPointerReleased)
          this.dragging = false;
        GameMain.ClearKeyState();
        if (GameMain.IsPointerDown)
          return;
        GameMain.ResetTouchState();
      }
    }
  }

  /// <summary>
  /// Holds the letter to compare with so its id can be matched through a Predicate when merging
  /// pages.
  /// </summary>
  private sealed class LetterMatcher
  {
    public MailLetter letter;

    internal bool MatchesLetter(MailLetter x) => x.letterId == this.letter.letterId;
  }

  /// <summary>
  /// Keeps the claim text and flags so the reward dialog callback can finish the claim flow after
  /// the dialog closes.
  /// </summary>
  private sealed class ClaimContext
  {
    public MailboxPanel owner;
    public bool incomplete;
    public string text;
    public bool reload;

    /// <summary>
    /// Always returns to the panel first, then shows the text as a notice when the claim was
    /// incomplete, or else reloads page 0 when reload was requested.
    /// </summary>
    internal void OnClaimComplete()
    {
      this.owner.SwitchToMe();
      if (this.incomplete)
        this.owner.ShowNotice(this.text, this.reload);
      else if (!this.reload)
        return;
      else
        this.owner.LoadPage(0);
    }
  }
}
