/*
 * Shows stacked modal message boxes, built on one shared window that is created lazily and then
 * reused. Each Show overload takes a pooled MessageBoxContext, gives it a new uid, adds it to the
 * top of contextStack and draws it at once. A button press reaches OnMsgBtnClicked through the
 * MsgBox_Btn_Clicked event with the pressed button's index. That handler pops the top context,
 * runs the matching callback and returns the context to the pool. It then either redraws the
 * context below it or hides the window.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Chiji.Gameplay.UI
{
    public class MessageBox : UIComponent
    {
        private const string windowprefab = "Exporter/UI/Common/Prefabs/MessageBox";

        /// <summary>
        /// The shared box used by every static method; ClearStack and ForceHide dereference it
        /// directly, so CreateWindow or a Show call must have run first.
        /// </summary>
        private static MessageBox instance = null;

        /// <summary>
        /// Values are slot indices into the prefab's GameObjectInventory, so their order must match
        /// the prefab.
        /// </summary>
        private enum EWidget
        {
            TitleText,
            ContentText,
            ButtonGroup,
        }

        private LocalizationText titleText;
        private LocalizationText contentText;
        private MessageButtonGroup btnGroup;

        /// <summary>
        /// Incremented before each context is filled in, so the first uid handed out is 1.
        /// </summary>
        private int uidCounter;
        /// <summary>
        /// Used as a stack: the last entry is the one on screen, and the earlier ones are shown
        /// again in reverse order as the newer ones are answered.
        /// </summary>
        private List<MessageBoxContext> contextStack = new List<MessageBoxContext>();

        public static MessageBox CreateWindow()
        {
            if (instance == null)
            {
                UIWindow window = Singleton<UIWindowManager>.instance.CreateWindow(windowprefab, true);
                instance = window.gameObject.AddComponent<MessageBox>();
                instance.Initialize(window);
            }

            return instance;
        }

        /// <summary>
        /// With no extra arguments, prms is an empty array, which OnOpenMsgBox treats as "no
        /// formatting". The returned uid grows by one for each Show call on the shared box.
        /// </summary>
        public static int Show(int titleId, int contentId, EMsgBtnType btnType1 = EMsgBtnType.Confirm, System.Action cb1 = null, params object[] prms)
        {
            CreateWindow();
            MessageBoxContext context = Singleton<SmartReferencePool>.instance.Fetch<MessageBoxContext>();
            instance.uidCounter++;
            context.uid = instance.uidCounter;
            context.titleId = titleId;
            context.contentId = contentId;
            context.prms = prms;
            context.btnCallbackList.Add(cb1);
            context.btnTypeList.Add(btnType1);
            instance.contextStack.Add(context);
            instance.OnOpenMsgBox(context);
            return context.uid;
        }

        /// <summary>
        /// Entry i of the callback and type lists pairs with button index i, so cb1 runs for button
        /// 0 and cb2 for button 1.
        /// </summary>
        public static int Show(int titleId, int contentId, EMsgBtnType btnType1, System.Action cb1, EMsgBtnType btnType2, System.Action cb2 = null, params object[] prms)
        {
            CreateWindow();
            MessageBoxContext context = Singleton<SmartReferencePool>.instance.Fetch<MessageBoxContext>();
            instance.uidCounter++;
            context.uid = instance.uidCounter;
            context.titleId = titleId;
            context.contentId = contentId;
            context.prms = prms;
            context.btnCallbackList.Add(cb1);
            context.btnTypeList.Add(btnType1);
            context.btnCallbackList.Add(cb2);
            context.btnTypeList.Add(btnType2);
            instance.contextStack.Add(context);
            instance.OnOpenMsgBox(context);
            return context.uid;
        }

        public static int Show(int titleId, int contentId, EMsgBtnType btnType1, System.Action cb1, EMsgBtnType btnType2, System.Action cb2, EMsgBtnType btnType3, System.Action cb3, params object[] prms)
        {
            CreateWindow();
            MessageBoxContext context = Singleton<SmartReferencePool>.instance.Fetch<MessageBoxContext>();
            instance.uidCounter++;
            context.uid = instance.uidCounter;
            context.titleId = titleId;
            context.contentId = contentId;
            context.prms = prms;
            context.btnCallbackList.Add(cb1);
            context.btnTypeList.Add(btnType1);
            context.btnCallbackList.Add(cb2);
            context.btnTypeList.Add(btnType2);
            context.btnCallbackList.Add(cb3);
            context.btnTypeList.Add(btnType3);
            instance.contextStack.Add(context);
            instance.OnOpenMsgBox(context);
            return context.uid;
        }

        /// <summary>
        /// Every pending context goes back to the pool before the list is emptied, so none of them
        /// is shown again.
        /// </summary>
        public static void ClearStack()
        {
            for (int i = 0; i < instance.contextStack.Count; i++)
            {
                instance.contextStack[i].Release();
            }
            instance.contextStack.Clear();
        }

        public static void ForceHide()
        {
            ClearStack();
            instance.SetActive(false);
        }

        /// <summary>
        /// Starts hidden, so nothing is visible until the first Show.
        /// </summary>
        protected override bool Init()
        {
            GameObjectInventory inventory = GetComponent<GameObjectInventory>();
            titleText = inventory.GetComponent<LocalizationText>((int)EWidget.TitleText);
            titleText.Initialize(m_window);
            contentText = inventory.GetComponent<LocalizationText>((int)EWidget.ContentText);
            contentText.Initialize(m_window);
            btnGroup = inventory.AddComponent<MessageButtonGroup>((int)EWidget.ButtonGroup);
            btnGroup.Initialize(m_window);

            SetActive(false);
            return base.Init();
        }

        protected override void RegisterListener()
        {
            Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RegisterListener<int>(Chiji.Gameplay.Utilities.EventID.MsgBox_Btn_Clicked, OnMsgBtnClicked);
        }

        protected override void RemoveListener()
        {
            Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.RemoveListener<int>(Chiji.Gameplay.Utilities.EventID.MsgBox_Btn_Clicked, OnMsgBtnClicked);
        }

        private void OnOpenMsgBox(MessageBoxContext context)
        {
            titleText.Id = context.titleId;
            // The content is formatted only when parameters were passed; otherwise the plain
            // content id is set.
            if (context.prms != null && context.prms.Length > 0)
                contentText.Format(context.contentId, context.prms);
            else
                contentText.Id = context.contentId;
            // Shows one button per callback entry and hides the rest, so the button indices line
            // up with btnCallbackList.
            btnGroup.SetBtns(context);

            SetActive(true);
        }

        /// <summary>
        /// The context is popped before its callback runs. If that callback calls Show, the new
        /// context becomes the top and is drawn by the step below, after the old context has been
        /// released.
        /// </summary>
        private void OnMsgBtnClicked(int index)
        {
            if (contextStack.Count < 1)
            {
                Debug.LogError("MessageBox Stack Out of Range!!!!");
                ClearStack();
                SetActive(false);
                return;
            }

            MessageBoxContext context = contextStack[contextStack.Count - 1];
            contextStack.Remove(context);
            // An index past the context's callbacks means the buttons and the context disagree; in
            // that case the whole stack is dropped and the box is hidden.
            if (index < context.btnCallbackList.Count)
            {
                if (context.btnCallbackList[index] != null)
                    context.btnCallbackList[index]();
            }
            else
            {
                Debug.LogError("MessageBox Btn Out of Range!!!!");
                ClearStack();
                SetActive(false);
                return;
            }
            context.Release();

            // Reveals the box underneath: with boxes A then B open, answering B redraws A. An
            // empty stack hides the window instead.
            if (contextStack.Count > 0)
                OnOpenMsgBox(contextStack[contextStack.Count - 1]);
            else
                SetActive(false);

            MonoSingleton<Chiji.Sound.CommonUISound>.instance.Play(Chiji.Sound.CommonUISound.E_AUDIO_CLIP_ID.E_OK);
        }
    }

}
