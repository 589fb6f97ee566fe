/*
 * Runs the chat dialog. The tab handlers switch between kingdom, alliance, chat-room and private
 * views, and the _channel property binds one ChatChannel from ChatManager at a time into the
 * scroll view. SelectChannel moves the callbacks from the old channel to the new one, loads
 * history and marks messages read. Incoming messages then pass through OnChannelMessageReceived
 * and AddMessage, which either scroll to the bottom or show the jump-to-bottom button.
 * OnSendButtonClick applies level, mute and empty-text gates, then routes to the megaphone, group
 * or private send path. The static openType records the active tab across openings.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using System;
using UnityEngine;
using I2.Loc;

namespace Chat
{
    public class ChatDlg : Dialog
    {
        /// <summary>
        /// These three values match Parameter.ChannelType (0, 1, 2). OpenType puts room at 2 and
        /// personal at 3, so channel-type numbers and OpenType values cannot be cast into each
        /// other.
        /// </summary>
        public const int CHAT_CHANNEL_TYPE_KINGDOM = 0;
        public const int CHAT_CHANNEL_TYPE_ALLIANCE = 1;
        public const int CHAT_CHANNEL_TYPE_PRIVATE = 2;
        private const float FIXED_CHAT_CD_TIME = 3.0f;
        public struct Params
        {
            public const string CHANNLE_TYPE = "chatChannel";
            public const string PRIVATE_CHANNEL_ID = "privateChannelId";
            public const string PRIVATE_CHANNEL_NAME = "privateChannelName";
        }

        public class Parameter : UI.Dialog.DialogParameter
        {
            public enum ChannelType
            {
                kingdom = 0,
                alliance = 1,
                personal = 2
            }

            /// <summary>
            /// OnOpen reads this to pick the starting tab. For personal, privateUid must name a
            /// user that DB_User can resolve, because OnOpen reads that user's channelId and
            /// userName.
            /// </summary>
            public ChannelType channelType;
            public long privateUid;
            public bool isOpenMegaphone;
            public bool isOpenFriend;
        }

        public enum OpenType
        {
            kingdom = 0,
            alliance = 1,
            room = 2,
            personal = 3
        }

        /// <summary>
        /// Static, so the last chosen tab carries over to the next opening when OnOpen gets no
        /// Parameter. InitDlg resets it to kingdom the first time a dialog instance initialises.
        /// </summary>
        public static OpenType openType = OpenType.kingdom;

        private bool canChatNow = true;
        public ChatContactList contactList;
        [SerializeField]
        private Panel panel;
        public ChatInputContainer input;
        public UIButton ModButton;
        public UISprite modeOpenSprite;
        private bool _init;
        public ChatRoomViewController chatRoomListView;
        private float chatCDTime;
        private int configedCDTime;
        /// <summary>
        /// Holds UI state through the Unity coroutine handle type.
        /// </summary>
        Coroutine chatCoroutine;
        private bool needGoBottom = false;

#region init
        List<ChatBar> _chatBars = new List<ChatBar>();

        /// <summary>
        /// Assigned once in InitDlg from GameEngine.Instance; every channel lookup and send in this
        /// class goes through it.
        /// </summary>
        private ChatManager _chatManager;
        /// <summary>
        /// The scroll view is bound through this property, not the backing field, so it always
        /// follows the current channel. Assigning a new non-null channel enables the scroll view,
        /// binds it and scrolls to the newest message. Assigning null disables and unbinds it. The
        /// trailing null check runs even when the value is unchanged, so setting null twice still
        /// leaves the scroll view disabled.
        /// </summary>
        private ChatChannel _channel
        {
            get
            {
                return __channel;
            }
            set
            {
                if (__channel != value)
                {
                    if (value == null)
                    {
                        this.panel.chatScrollView.enabled = false;
                        this.panel.chatScrollView.channel = null;
                    }
                    else
                    {
                        this.panel.chatScrollView.enabled = true;
                        this.panel.chatScrollView.channel = value;

                        this.panel.chatScrollView.SetMessageBottom(-1);
                    }
                    __channel = value;
                }
                if (_channel == null)
                {
                    this.panel.chatScrollView.enabled = false;
                    this.panel.chatScrollView.channel = null;
                }
            }
        }
        private ChatChannel __channel = null;
        /// <summary>
        /// Read only by CheckAtBottom as a 1-based index into _chatBars.
        /// </summary>
        private int _chatBarTop;
        /// <summary>
        /// True when the bound channel is the player's own user channel; set in SelectChannel. It
        /// switches sending to the private path and makes incoming messages be filtered by
        /// privateTargetChannelId.
        /// </summary>
        public bool isPrivateChannel;
        /// <summary>
        /// Channel id of the other person in a private conversation. SendConfirmPrivateMsg sends to
        /// it, and OnChannelMessageReceived filters on it. Group channels set it to the default 0.
        /// </summary>
        private long privateTargetChannelId;

        /// <summary>
        /// Guarded by _init, so subscribing to onPrivateUnreadChanged and wiring the scroll-view
        /// and table callbacks happen once per instance. Calling it again, as the personal branch
        /// of OnOpen does, returns at once. It also seeds the private unread badge from the current
        /// count, because later changes only arrive through the event.
        /// </summary>
        private void InitDlg()
        {
            if (_init)
            {
                return;
            }
            _init = true;
            panel.chatScrollView.onPortaitClick = OnChatPortaitClick;

            
            _chatManager = GameEngine.Instance.ChatManager;
            _chatManager.onPrivateUnreadChanged += OnPrivateChannelUnreadChanged;

            panel.msgTable.onReposition = OnMsgTableReset;

            panel.defaultText.text = Utils.XLAT("chat_message_character_limit");
            panel.defaultText2.text = Utils.XLAT("chat_message_character_limit");

            CheckSilence();

            openType = ChatDlg.OpenType.kingdom;
            panel.privateNotifyCount = _chatManager.GetPrivateChannelUnreadCount();
        }
 #endregion


        /// <summary>
        /// chat room
        /// </summary>
        public void OnTagRoomButtonClick()
        {
            openType = ChatDlg.OpenType.room;
            this.CloseModMode();
            SQChatService.Instance.ResetChatConstraint();
            MessageHub.inst.GetPortByAction("Chat:getInitChatRooms").SendRequest(null, null, true);
            this.input.SelectedIndex = 1;
            this.panel.tabs.SetCurrentTab((int)ChatTabType.room, true);
            this.panel.isNewMessageReceived = false;
            this.panel.inputConatiner.gameObject.SetActive(false);
            this.panel.msgContainer.gameObject.SetActive(false);
            this.input.Clear();
            if (_channel != null)
            {
                _channel.onMessageSended = null;
                _channel.onMessageReceived = null;
                _channel.onHistoryLoaded = null;
                _channel = null;
            }
            this.contactList.Hide();
            this.panel.BT_Contact_List.gameObject.SetActive(false);
            this.chatRoomListView.Show(_chatManager, _channel, this);
        }

        /// <summary>
        /// Kingdom is the only tab handler that leaves moderator mode as it is. ModButton is hidden
        /// first and shown again only for moderators, who also get the short input instead of the
        /// long one. The kingdom channel is bound before CheckSilence runs, so the silence check
        /// sees the new channel.
        /// </summary>
        public void OnTagKingdomButtonClick()
        {
            chatRoomListView.Hide();
            openType = ChatDlg.OpenType.kingdom;
            SQChatService.Instance.ResetChatConstraint();
            this.panel.tabs.SetCurrentTab((int)ChatTabType.kingdom, true);
            input.SelectedIndex = 0;
            this.input.Clear();
            UIManager.inst.publicHUD.chatMiniDlg.isKingdomChannel = true;
            SelectChannel(_chatManager.kingdomChannelId);
            this.panel.msgScrollView.ResetPosition();
            this.panel.isNewMessageReceived = false;
            this.panel.inputConatiner.gameObject.SetActive(true);
            CheckSilence();
            this.panel.channelTitle.text = Utils.XLAT("chat_kingdom_chat_subtitle");
            this.panel.msgContainer.gameObject.SetActive(true);
            this.contactList.Hide();
            this.panel.BT_Contact_List.gameObject.SetActive(false);
            ModButton.gameObject.SetActive(false);

            input.UseLongInput(true);
            if (PlayerData.inst.moderatorInfo.IsModerator)
            {
                ModButton.gameObject.SetActive(true);
                input.UseLongInput(false);
            }
        }

        /// <summary>
        /// An allianceChannelId of 0 is treated as "no alliance". In that case the tab is not
        /// switched; AllianceJoinDlg opens instead, while the room list and contact list have
        /// already been hidden and openType is already alliance.
        /// </summary>
        public void OnTagAllianceButtonClick()
        {
            CloseModMode();
            SQChatService.Instance.ResetChatConstraint();
            chatRoomListView.Hide();
            openType = ChatDlg.OpenType.alliance;
            this.contactList.Hide();
            this.panel.isNewMessageReceived = false;
            this.panel.BT_Contact_List.gameObject.SetActive(false);
            if (_chatManager.allianceChannelId != 0)
            {
                UIManager.inst.publicHUD.chatMiniDlg.isKingdomChannel = false;
                this.panel.tabs.SetCurrentTab((int)ChatTabType.alliance, true);
                input.SelectedIndex = 1;
                SelectChannel(_chatManager.allianceChannelId);

                this.panel.msgScrollView.ResetPosition();
                this.panel.inputConatiner.gameObject.SetActive(true);
                CheckSilence();
                this.panel.channelTitle.text = Utils.XLAT("chat_alliance_chat_subtitle");
                this.input.Clear();
                this.panel.msgContainer.gameObject.SetActive(true);
            }
            else
            {
                UIManager.inst.OpenDlg("Alliance/AllianceJoinDlg", null, true, true, true);
            }
        }

        /// <summary>
        /// The private tab first shows the contact list with no bound channel. The input and
        /// message areas stay hidden until a contact is chosen; OnContactBarClick then calls
        /// OpenPrivateChannel, which shows them again.
        /// </summary>
        public void OnTagPrivateButtonClick()
        {
            CloseModMode();
            SQChatService.Instance.ResetChatConstraint();
            chatRoomListView.Hide();
            openType = ChatDlg.OpenType.personal;
            this.panel.isNewMessageReceived = false;
            this.panel.tabs.SetCurrentTab((int)ChatTabType.personal, true);
            input.SelectedIndex = 1;
            this.panel.inputConatiner.gameObject.SetActive(false);
            this.panel.channelTitle.text = Utils.XLAT("chat_alliance_private_title");
            this.input.Clear();
            this.panel.msgContainer.gameObject.SetActive(false);
            if (_channel != null)
            {
                _channel.onMessageSended = null;
                _channel.onMessageReceived = null;
                _channel.onHistoryLoaded = null;
                this._channel = null;
            }
            this.panel.BT_Contact_List.gameObject.SetActive(true);
            contactList.Show();
        }

        /// <summary>
        /// Subscribed to AllianceManager.onLeave in OnEnable. When the player leaves an alliance
        /// while a group channel is open and ChatManager no longer returns that channel id, the
        /// whole dialog closes. This keeps the view from staying bound to a channel the manager has
        /// dropped.
        /// </summary>
        public void OnAllianceQuit()
        {
            if (!isPrivateChannel && _channel != null && _chatManager.GetChatChannel(_channel.channelId) == null)
            {
                UIManager.inst.CloseDlg();
            }
        }

        public void OnCloseButtonClick()
        {
            UIManager.inst.CloseDlg();
        }

        public void OnContactButtonClick()
        {
            UIManager.inst.OpenPopup("Chat/ChatContactPopup", new ChatContactPopup.Parameter() { showPendingInvited = false });
        }

        public void OnHypelinkButtonClick()
        {

        }

        public void OnCreateAllianceClick()
        {

        }

        public void OnJoinAllianceClick()
        {

        }

        /// <summary>
        /// Gates run in a fixed order. The level tip applies only on the kingdom tab. For example,
        /// with the switch on, no bound account, stronghold level 5 and a limit of 10, a toast
        /// shows the limit and nothing is sent. A muted player then gets a popup with the time
        /// remaining, and text that is empty or only whitespace is dropped. Only after that does
        /// the send go to the group path (megaphone or plain) or the private path.
        /// </summary>
        public void OnSendButtonClick()
        {
            int _chatLevelLimit = ChatAndMailConstraint.Instance.LevelLimit;
            bool _CheckSwitch = ChatAndMailConstraint.Instance.SwitchState;
            bool _HasBindAccount = ChatAndMailConstraint.Instance.HasBindAccount();
            bool _needShowTip = _CheckSwitch && (!_HasBindAccount) && (CityManager.inst.mStronghold.mLevel < _chatLevelLimit);

            if (openType == ChatDlg.OpenType.kingdom)
            {
                if (_needShowTip)
                {
                    string showTipStr = I2.Loc.ScriptLocalization.GetWithMultyContents("toast_kingdom_talk_use_forbidden", true, _chatLevelLimit.ToString());
                    UI.UIManager.inst.toast.Show(showTipStr, null, 4f, false);
                    return;
                }
            }

            if (PlayerData.inst.userData.IsShutUp)
            {
                MessageBoxWith1Button.Parameter msgParam = new MessageBoxWith1Button.Parameter();
                msgParam.Title = Utils.XLAT("chat_silenced_title");
                msgParam.Content = I2.Loc.ScriptLocalization.GetWithMultyContents("chat_silenced_description", true, Utils.FormatTime(PlayerData.inst.userData.ShutUpLeftTime, false, false));
                msgParam.Okay = Utils.XLAT("id_uppercase_okay");
                msgParam.OkayCallback = null;
                UIManager.inst.OpenPopup("MessageBoxWith1Button", msgParam);
                return;
            }
            string str = input.InputText;
            if (String.IsNullOrEmpty(str) || String.IsNullOrEmpty(str.Trim()))
            {
                return;
            }
            if (!isPrivateChannel)
            {
                if (input.IsUseMegahone())
                {
                    ShowMegahoneUse();
                }
                else
                {
                    SendContent();
                }
            }
            else
            {
                //send private message
                var otherUser = DBManager.inst.DB_User.GetUserByChannelId(privateTargetChannelId);
                // If no user maps to the target channel id, the click does nothing. Private
                // messages also go only to ids in the friend list; anyone else gets a toast.
                if (otherUser != null)
                {
                    if (DBManager.inst.DB_Contacts.friends.Contains(otherUser.uid))
                    {
                        SendPrivateMsg();
                    }
                    else
                    {
                        UI.UIManager.inst.toast.Show(Utils.XLAT("toast_chat_private_must_be_contact"), null, 4f, false);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the active tab to the numeric type that SQChatService.RemoteCheckChatContent
        /// expects. Any unmatched value falls back to 1, the kingdom code.
        /// </summary>
        private int GetSQChatType()
        {
            switch (openType)
            {
                case OpenType.kingdom:
                    return 1;
                case OpenType.personal:
                    return 5;
                case OpenType.alliance:
                    return 2;
                case OpenType.room:
                    return 3;
            }
            return 1;
        }

        /// <summary>
        /// The megaphone text passes a remote content check first. Only a passing result opens the
        /// item confirmation; a failing one shows a toast and keeps the input.
        /// </summary>
        private void ShowMegahoneUse()
        {
            MsgService.Instance.RemoteCheckChatContent(input.InputText, 2, (bool canSend, string content) =>
            {
                if (!canSend)
                {
                    UI.UIManager.inst.toast.Show(Utils.XLAT("toast_all_name_failure"), null, 4f, false);
                    return;
                }
                ConfirmMegahoneUse();
            });
        }

        /// <summary>
        /// Opens the use-item confirmation for the megaphone item, with the current text stored
        /// under "content". SendMegahoneContent runs only if the player confirms the use.
        /// </summary>
        private void ConfirmMegahoneUse()
        {
            string itemId = "item_megaphone";
            UseItemConfirmPopUp.Parameter coms = new UseItemConfirmPopUp.Parameter();
            coms.itemID = itemId;
            coms.buttonLabel = I2.Loc.ScriptLocalization.Get("chat_uppercase_send_button", true);
            Hashtable param = new Hashtable();
            param.Add("content", input.InputText);
            coms.param = param;
            coms.onUseCallBack = SendMegahoneContent;
            UIManager.inst.OpenPopup("UseItemConfirmPopUp", coms);
        }

        /// <summary>
        /// Sends the current input text after the local word filter; it does not use the content
        /// returned by the earlier remote check.
        /// </summary>
        private void SendMegahoneContent()
        {
            ChatMessageManager.SendSpeakerMessage(IllegalWordsUtils.Filter(input.InputText));
            input.Clear();
        }

        /// <summary>
        /// When CustomDefine.IsTorlaZoPackage() is true, SQChatService's
        /// CanChat/BeginChatConstraint pair rate-limits sending: a send starts the constraint, and
        /// a blocked send shows the cooldown toast. Otherwise only the mute flag is checked.
        /// </summary>
        private void SendContent()
        {
            if (CustomDefine.IsTorlaZoPackage())
            {
                if (SQChatService.Instance.CanChat)
                {
                    SendConfirmContent();
					SQChatService.Instance.BeginChatConstraint();
                }
                else
                {
                    SQChatService.Instance.ShowChatCDToast();
                    return;
                }
            }
            else
            {
                if (PlayerData.inst.userData.IsShutUp)
                {
                    MsgService.Instance.ShowMuteChatToast();
                }
                else
                {
                    SendConfirmContent();
                }
            }
        }

        /// <summary>
        /// Each send does two things. It adds the locally filtered text through SendGroupMessage
        /// with the flag pair (true, false) and clears the input straight away. Once the remote
        /// content check accepts the text, it sends the returned content with the flag pair (false,
        /// true).
        /// </summary>
        private void SendConfirmContent()
        {
            if (CustomDefine.IsTorlaZoPackage())
            {
                // The channel and alliance ids are captured before the async check. The callback
                // then targets the channel that was open at send time even if the player has
                // switched tabs since.
                long lastChannleId = this._channel.channelId;
                long lastAllianceChannelId = _chatManager.allianceChannelId;
                SQChatService.Instance.RemoteCheckChatContent(input.InputText, GetSQChatType(), (result, status) =>
                {
                    if (result == true && status.state == 1)
                    {
                        _chatManager.SendGroupMessage(lastChannleId, status.content, null, false, true);
                        // Only when the channel is the alliance channel and the player's member
                        // title is at least 4 is the text also pushed as "name:content" through
                        // PushGroupMessage. Each null check guards the next step of the chain.
                        if (lastChannleId == lastAllianceChannelId && PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.members != null && PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid) != null && PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid).title >= 4)
                        {
                            _chatManager.PushGroupMessage(lastChannleId, string.Format("{0}:{1}", PlayerData.inst.userData.userName, status.content), null);
                        }
                    }
                });
            }
            else
            {
                long lastChannleId = this._channel.channelId;
                long lastAllianceChannelId = _chatManager.allianceChannelId;

                // On this path the content check uses a fixed type of 2 instead of
                // GetSQChatType(), and a rejected check silently drops the send.
                MsgService.Instance.RemoteCheckChatContent(input.InputText, 2, (bool canSend, string content) =>
                {
                    if (!canSend)
                    {
                        return;
                    }
                    _chatManager.SendGroupMessage(lastChannleId, content, null, false, true);
                    if (lastChannleId == lastAllianceChannelId && PlayerData.inst.allianceData != null && PlayerData.inst.allianceData.members != null && PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid) != null && PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid).title >= 4)
                    {
                        _chatManager.PushGroupMessage(lastChannleId, string.Format("{0}:{1}", PlayerData.inst.userData.userName, content), null);
                    }
                });
            }

            _chatManager.SendGroupMessage(this._channel.channelId, IllegalWordsUtils.Filter(input.InputText), null, true, false);
            input.Clear();
        }
        
        /// <summary>
        /// Same gating as SendContent, applied to the private path. In the SQChatService branch a
        /// blocked send only shows the cooldown toast.
        /// </summary>
        private void SendPrivateMsg()
        {
            if (CustomDefine.IsTorlaZoPackage())
            {
                if (SQChatService.Instance.CanChat)
                {
                    SendConfirmPrivateMsg();
					SQChatService.Instance.BeginChatConstraint();
                }
                else
                {
                    SQChatService.Instance.ShowChatCDToast();
                }
            }
            else
            {
                if (PlayerData.inst.userData.IsShutUp)
                {
                    MsgService.Instance.ShowMuteChatToast();
                }
                else
                {
                    SendConfirmPrivateMsg();
                }
            }
        }

        /// <summary>
        /// Same two-part pattern as SendConfirmContent: the filtered text is added locally at once
        /// with (true, false), and the server-checked content is sent later with (false, true).
        /// privateTargetChannelId is read again when the callback runs, so switching conversations
        /// before the check returns changes the recipient.
        /// </summary>
        private void SendConfirmPrivateMsg()
        {
            if (CustomDefine.IsTorlaZoPackage())
            {
                SQChatService.Instance.RemoteCheckChatContent(input.InputText, GetSQChatType(), (result, status) => 
                {
                    if (result == true && status.state == 1)
                    {
                        _chatManager.SendPersonalMessage(privateTargetChannelId, status.content, null, false, true);
                    }
                });
            }
            else
            {
                MsgService.Instance.RemoteCheckChatContent(input.InputText, 2, (bool canSend, string content) =>
                {
                    if (!canSend)
                    {
                        return;
                    }
                    _chatManager.SendPersonalMessage(privateTargetChannelId, content, null, false, true);
                });
            }
            _chatManager.SendPersonalMessage(privateTargetChannelId, IllegalWordsUtils.Filter(input.InputText), null, true, false);
            input.Clear();
        }

        //select Channel
        public void SelectChannel(long channelId, long targetChannelId = 0)
        {
            if (_channel != null)
            {
                _channel.onMessageSended = null;
                _channel.onMessageReceived = null;
                _channel.onHistoryLoaded = null;
            }
            isPrivateChannel = channelId == _chatManager.userChannelId;
            _channel = _chatManager.GetChatChannel(channelId, targetChannelId);
            privateTargetChannelId = targetChannelId;
            if (_channel != null)
            {
                // Sent and received messages both go to OnChannelMessageReceived, so the player's
                // own messages follow the same scroll logic.
                this._channel.onMessageSended = OnChannelMessageReceived;
                this._channel.onMessageReceived = OnChannelMessageReceived;
                this._channel.onHistoryLoaded = OnChannelHistoryLoaded;
                if (isPrivateChannel)
                {
                    // Private channels load per-person history; other channels load group
                    // messages. Either way, loaded history arrives later through
                    // OnChannelHistoryLoaded.
                    _channel.LoadPersonalHistory();
                }
                else
                {
                    _channel.LoadGroupMessage();
                }
                _channel.ReadMessages();
            }
            RefreshMsgPanel();
        }

        /// <summary>
        /// Used for contact-bar and user-based openings. The tab, title and message and input areas
        /// are set up before SelectChannel binds the conversation, and CheckSilence then refreshes
        /// the send button for it.
        /// </summary>
        private void OpenPrivateChannel(long targetChannelId, long targetUserId, string channelName)
        {
            CloseModMode();
            panel.tabs.SetCurrentTab((int)ChatTabType.personal, true);
            panel.channelTitle.text = channelName;
            panel.msgContainer.gameObject.SetActive(true);
            panel.inputConatiner.gameObject.SetActive(true);
            SelectChannel(_chatManager.userChannelId, targetChannelId);
            CheckSilence();
        }

        private void RefreshMsgPanel(bool needResetPosition = true)
        {
            GoBottom();
        }

        IEnumerator RepositionDelay(bool needResetPosition = true)
        {
            yield return new WaitForSeconds(0.05f);
            this.panel.msgTable.Reposition();
            this.panel.isNewMessageReceived = false;
            GoBottom();
        }

        /// <summary>
        /// Scrolls to the newest message (SetMessageBottom(-1), the same call the _channel setter
        /// makes) and hides the jump-to-bottom button.
        /// </summary>
        public void GoBottom(bool intance = true)
        {
            panel.chatScrollView.SetMessageBottom(-1);
            panel.isNewMessageReceived = false;
        }

        /// <summary>
        /// Group channels show every message. On the shared user channel, only messages whose
        /// sender or receiver is the current target are shown, so other conversations are ignored.
        /// Either way the channel is marked read again, so messages that arrive while the dialog is
        /// open do not count as unread.
        /// </summary>
        private void OnChannelMessageReceived(ChatMessage message, bool needResetPosition)
        {
            if (!isPrivateChannel)
            {
                AddMessage(message);
            }
            else if (message.senderChannelId == privateTargetChannelId || message.receiveChannelId == privateTargetChannelId)
            {
                AddMessage(message);
            }
            if (_channel != null)
            {
                _channel.ReadMessages();
            }
        }

        /// <summary>
        /// Single-argument overload for callbacks that pass only the message; it forwards with
        /// needResetPosition set to true.
        /// </summary>
        private void OnChannelMessageReceived(ChatMessage message)
        {
            this.OnChannelMessageReceived(message, true);
        }

        /// <summary>
        /// The player's own messages always scroll to the bottom. Other people's messages scroll
        /// only if the view is already at the bottom; otherwise the jump-to-bottom button appears
        /// so the player's reading position is kept.
        /// </summary>
        void AddMessage(ChatMessage message)
        {
            if (message.senderUid == PlayerData.inst.uid)
            {
                GoBottom();
            }
            else
            {
                if (panel.chatScrollView.atBottom)
                {
                    GoBottom();
                }
                else
                {
                    this.panel.isNewMessageReceived = true;
                }
            }
        }

        public void OnMsgStopMoving()
        {
        }

        public void OnMsgTableReset()
        {
            if (needGoBottom)
            {
                GoBottom();
            }
        }

        /// <summary>
        /// Clicking your own portrait does nothing. For anyone else the menu popup receives the
        /// sender's ids, name, icons and text, with personMuteAdmin set to 1 when message.isMod is
        /// true and 0 otherwise.
        /// </summary>
        private void OnChatPortaitClick(ChatMessage message)
        {
            if (message.senderUid != PlayerData.inst.uid)
            {
                int showMute = message.isMod ? 1 : 0;
                UIManager.inst.OpenPopup("Chat/ChatMenuPopup", new ChatMenuPopup.Paramer()
                {
                    personalChannelId = message.senderChannelId,
                    personalName = message.senderName,
                    senderCustomIcon = message.senderCustomIconUrl,
                    personalUid = message.senderUid,
                    personMuteAdmin = showMute,
                    personIcon = message.senderIcon,
                    content = message.chatText,
                });
            }
        }

        private void OnChatBarClick(ChatMessage message)
        {
        }

        public void ShowPersonalChannel(long uid)
        {
            this.ShowPersonalChannel(DBManager.inst.DB_User.Get(uid));
        }

        /// <summary>
        /// A null user, such as an unknown uid passed to the overload above, is ignored.
        /// </summary>
        public void ShowPersonalChannel(UserData userData)
        {
            if (userData != null)
            {   
                OpenPrivateChannel(userData.channelId, userData.uid, userData.userName_Kingdom_Alliance_Name);
            }
        }

        public void OnPrivateChannelUnreadChanged(int count)
        {
            panel.privateNotifyCount = count;
        }

        /// <summary>
        /// History can load for a channel that is no longer shown. Only a load for the current
        /// channel scrolls the view.
        /// </summary>
        public void OnChannelHistoryLoaded(long channelId)
        {
            if (_channel != null && _channel.channelId == channelId)
            {
                GoBottom();
            }
        }

        /// <summary>
        /// Square brackets are swapped for full-width brackets, so the text passes no literal [ or
        /// ] to NGUI labels, which parse them as markup. The result is cut to 140 by
        /// Utils.GetLimitStr and written back to the input. The send button state and silence check
        /// are then refreshed.
        /// </summary>
        public void OnTextChanged()
        {
            // check input
            string limitstr = input.InputText;
            limitstr = limitstr.Replace("[", "【");
            limitstr = limitstr.Replace("]", "】");
            input.InputText = Utils.GetLimitStr(limitstr, 140);
            input.CheckBt();
            CheckSilence();
        }

		private bool CheckAtBottom()
		{
			if(_chatBars!= null && _chatBars.Count > 1 &&_chatBars.Count >= _chatBarTop && _chatBarTop > 0)
			{
				return  _chatBars[_chatBarTop - 1].transform.position.y > - 1;
			}
			return true;
		}

        public void OnContactBarClick(long uid)
        {
            ShowPersonalChannel(DBManager.inst.DB_User.Get(uid));
        }

        public void OnContactListShowClick()
        {
            contactList.Show();
        }

        public void OnGoBottomClick()
        {
            GoBottom();
            panel.isNewMessageReceived = false;
        }

        /// <summary>
        /// Callbacks are reattached to a channel that survived a disable, and the contact list and
        /// alliance-leave handlers are wired here. OnDisable undoes the callbacks and the onLeave
        /// subscription.
        /// </summary>
        public void OnEnable()
        {
            if (_channel != null)
            {
                _channel.onMessageSended = OnChannelMessageReceived;
                _channel.onMessageReceived = OnChannelMessageReceived;
                _channel.onHistoryLoaded = OnChannelHistoryLoaded;
                _channel.onHistoryLoaded = null;
            }
            contactList.onContactBarClick = OnContactBarClick;

            AllianceManager.Instance.onLeave += OnAllianceQuit;
        }

        public void OnDisable()
        {
            if (_channel != null)
            {
                _channel.onMessageSended = null;
                _channel.onMessageReceived = null;
                _channel.onHistoryLoaded = null;
            }

            // AllianceManager.Instance is touched only while GameEngine.IsReady(), so
            // unsubscribing is skipped during teardown.
            if (GameEngine.IsReady())
            {
                AllianceManager.Instance.onLeave -= OnAllianceQuit;
            }
        }

        /// <summary>
        /// Runs every frame, hiding the jump-to-bottom button as soon as the player scrolls back to
        /// the bottom by hand.
        /// </summary>
        public void Update()
        {
            if (panel.chatScrollView.atBottom)
            {
                panel.isNewMessageReceived = false;
            }
        }

        /// <summary>
        /// Only a room channel whose member entry for the player has silence status disables both
        /// send buttons, shows red crosses and a toast. In every other case input.CheckBt decides
        /// the button state and the send icons are restored. Tab handlers call this after binding a
        /// channel, so it reflects the new channel.
        /// </summary>
        public void CheckSilence()
        {
            if (_channel != null)
            {
                ChatRoomData roomData = DBManager.inst.DB_room.GetRoomByChannelId(_channel.channelId);
                if (roomData != null && roomData.members.ContainsKey(PlayerData.inst.uid))
                {
                    ChatRoomMember member = roomData.members[PlayerData.inst.uid];
                    if (member != null && member.status == ChatRoomMember.Status.silence)
                    {
                        panel.BT_Send.isEnabled = false;
                        panel.BT_Send_Alliance.isEnabled = false;
                        panel.sendSprite.spriteName = "red_cross";
                        panel.sendSprite_alliance.spriteName = "red_cross";
                        UIManager.inst.toast.Show(Utils.XLAT("toast_chat_admin_silenced"), null, 4.0f, false);
                        return;
                    }
                }
            }
            this.input.CheckBt();
            panel.sendSprite.spriteName = "icon_send";
            panel.sendSprite_alliance.spriteName = "icon_send";
        }

        /// <summary>
        /// InitDlg runs on creation so _chatManager and its event subscription exist before OnOpen
        /// chooses a tab.
        /// </summary>
        public override void OnCreate(UIControler.UIParameter orgParam)
        {
            base.OnCreate(orgParam);
            InitDlg();
        }

        /// <summary>
        /// The mode indicator is shown only when the player is a moderator and mod mode is on, so a
        /// non-moderator never sees it even if OpenModMode is true.
        /// </summary>
        private void updateModMode()
        {
            bool open = PlayerData.inst.moderatorInfo.IsModerator && PlayerData.inst.moderatorInfo.OpenModMode;
            this.modeOpenSprite.gameObject.SetActive(open);
        }

        private void OnModBtn()
        {
            bool open = PlayerData.inst.moderatorInfo.OpenModMode;
            if (open)
            {
                PlayerData.inst.moderatorInfo.OpenModMode = false;
            }
            else
            {
                PlayerData.inst.moderatorInfo.OpenModMode = true;
            }
            updateModMode();
        }

        /// <summary>
        /// Every tab handler except kingdom calls this, so mod mode is switched off whenever the
        /// player leaves the kingdom view.
        /// </summary>
        private void CloseModMode()
        {
            PlayerData.inst.moderatorInfo.OpenModMode = false;
            updateModMode();
        }

        public override void OnShow(UIControler.UIParameter orgParam)
        {
            base.OnShow(orgParam);
            panel.chatScrollView.SetMessageBottom(-1);
            chatRoomListView.UpdateRoomTabSymbol();
            updateModMode();
            // Added here and removed in OnHide. The two calls must stay paired so one show/hide
            // cycle leaves no extra click handler.
            EventDelegate.Add(ModButton.onClick, OnModBtn);
        }

        public override void OnHide(UIControler.UIParameter orgParam)
        {
            // The scroll view is released before base.OnHide runs, and the chat rate constraint is
            // reset so hiding the dialog clears any running cooldown.
            panel.chatScrollView.Release();
            base.OnHide(orgParam);
            EventDelegate.Remove(ModButton.onClick, OnModBtn);
            SQChatService.Instance.ResetChatConstraint();
        }

        /// <summary>
        /// With a Parameter, the requested channel type picks the tab; the contact popup and the
        /// megaphone can also open. Without one, the static openType reopens the last tab. Alliance
        /// falls back to kingdom when the player has no alliance, and personal falls to the default
        /// kingdom branch because a private target cannot be rebuilt without a Parameter.
        /// </summary>
        public override void OnOpen(UIControler.UIParameter orgParam)
        {
            base.OnOpen(orgParam);
            Parameter param = orgParam as Parameter;
            if (param != null)
            {
                if (param.isOpenFriend)
                {
                    UIManager.inst.OpenPopup("Chat/ChatContactPopup",new ChatContactPopup.Parameter() { showPendingInvited = true });
                }

                switch (param.channelType)
                {
                    case Parameter.ChannelType.kingdom:
                        OnTagKingdomButtonClick();
                        break;
                    case Parameter.ChannelType.alliance:
                        OnTagAllianceButtonClick();
                        break;
                    case Parameter.ChannelType.personal:
                        {
                            // The personal case activates the object and calls InitDlg before
                            // using _chatManager. The _init guard makes the repeated call
                            // harmless.
                            this.gameObject.SetActive(true);
                            InitDlg();
                            openType = Chat.ChatDlg.OpenType.personal;
                            this.CloseModMode();
                            this.panel.tabs.SetCurrentTab((int)ChatTabType.personal, true);
                            UserData userData = DBManager.inst.DB_User.Get(param.privateUid);
                            this.SelectChannel(_chatManager.userChannelId, userData.channelId);
                            this.panel.channelTitle.text = userData.userName;
                            this.panel.msgContainer.gameObject.SetActive(true);
                            this.panel.msgScrollView.ResetPosition();
                            this.panel.inputConatiner.gameObject.SetActive(true);
                            this.CheckSilence();
                            this.chatRoomListView.Hide();
                            break;
                        }
                }

                if (param!=null && param.isOpenMegaphone)
                {
                    input.OpenMegaphone();
                }
            }
            else
            {
                switch (ChatDlg.openType)
                {
                    case OpenType.kingdom:
                        this.OnTagKingdomButtonClick();
                        break;

                    case OpenType.alliance:
                        if (PlayerData.inst.allianceId != 0)
                        {
                            this.OnTagAllianceButtonClick();
                        }
                        else
                        {
                            this.OnTagKingdomButtonClick();
                        }
                        break;

                    case OpenType.room:
                        this.OnTagRoomButtonClick();
                        break;
                    default:
                        this.OnTagKingdomButtonClick();
                        break;
                }
            }
        }

#region struct
        [Serializable]
        protected class Panel
        {
            public ChatScrollView chatScrollView;
            public Transform msgContainer;
            public UIScrollView msgScrollView;
            public UITable msgTable;
            public ChatBar orgChatBar;

            public UILabel channelTitle;
            public Transform tagContainer;
            public PageTabsMonitor tabs;
            public Transform privateNotifyContainer;
            public UILabel privateNotifyText;

            public Transform inputConatiner;
            public UISprite sendSprite;
            public UISprite sendSprite_alliance;
            public UIButton BT_Send;
            public UIButton BT_Send_Alliance;
            public UIInput input;
            public UILabel defaultText;
            public UILabel defaultText2;
            public UIButton BT_Contact;
            public UIButton BT_Contact_List;
            public UIButton BT_Close;
            public UIButton BT_Hypelink;
            public UIButton BT_ToBottom;

            /// <summary>
            /// Has no backing field: the jump-to-bottom button's active state is the flag itself.
            /// </summary>
            public bool isNewMessageReceived
            {
                get
                {
                    return this.BT_ToBottom.gameObject.activeSelf;
                }
                set
                {
                    this.BT_ToBottom.gameObject.SetActive(value);
                }
            }

            /// <summary>
            /// Write-only badge count. Zero or negative hides the badge, 42 shows "42", and 100 or
            /// more shows "99+".
            /// </summary>
            public int privateNotifyCount
            {
                set
                {
                    if (value <= 0)
                    {
                        this.privateNotifyContainer.gameObject.SetActive(false);
                    }
                    else
                    {
                        privateNotifyContainer.gameObject.SetActive(true);
                        if (value >= 100)
                        {
                            this.privateNotifyText.text = "99+";
                        }
                        else
                        {
                            this.privateNotifyText.text = value.ToString();
                        }
                    }
                }
            }
        }
#endregion
    }
}
