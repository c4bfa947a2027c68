/*
 * Runs a message box laid out as three alternative button rows, called tabs, which hold one, two
 * and three buttons. Awake reads inventory slots 0 to 4 as caption, content, tab1, tab2 and tab3,
 * and wires every button. Each button is wired to the handler for its position, so the first
 * button of any tab raises onButton1Click. Callers set the texts, subscribe to the events and call
 * Show with the tab index, then call Close to hide every row.
 */
using Calrorel.Network;
using UnityEngine;
using UnityEngine.UI;

namespace Chiji.Gameplay.UI
{
    public class MessageBoxImpl : MonoBehaviour
    {
        private GameObjectInventory m_inventory;
        private Text m_caption;
        private Text m_context;
        /// <summary>
        /// One caption reference per button per tab, because the same logical button exists in each
        /// tab that is wide enough for it.
        /// </summary>
        private Text m_tab1_button1_caption;
        private Text m_tab2_button1_caption;
        private Text m_tab2_button2_caption;
        private Text m_tab3_button1_caption;
        private Text m_tab3_button2_caption;
        private Text m_tab3_button3_caption;

        private GameObject tab1;
        private GameObject tab2;
        private GameObject tab3;

        private bool m_isShown = false;

        public bool isShown
        {
            get { return m_isShown; }
        }

        /// <summary>
        /// Writes to the first button of all three tabs, so the caption is right whichever tab Show
        /// activates.
        /// </summary>
        public void setButton1Caption(string text)
        {
            m_tab1_button1_caption.text = text;
            m_tab2_button1_caption.text = text;
            m_tab3_button1_caption.text = text;
        }

        /// <summary>
        /// Only tabs 2 and 3 have a second button.
        /// </summary>
        public void setButton2Caption(string text)
        {
            m_tab2_button2_caption.text = text;
            m_tab3_button2_caption.text = text;
        }

        public void setButton3Caption(string text)
        {
            m_tab3_button3_caption.text = text;
        }

        public void setCaption(string text)
        {
            m_caption.text = text;
        }

        public void setContext(string text)
        {
            m_context.text = text;
        }

        public event VoidCallback onButton1Click;
        public event VoidCallback onButton2Click;
        public event VoidCallback onButton3Click;

        /// <summary>
        /// Each button's caption is a child named "Text", and the buttons are found by child order,
        /// so the prefab's hierarchy must keep that order.
        /// </summary>
        private void Awake()
        {
            m_inventory = GetComponent<GameObjectInventory>();
            m_caption = m_inventory.Get(0).GetComponent<Text>();
            m_context = m_inventory.Get(1).GetComponent<Text>();

            tab1 = m_inventory.Get(2);
            Button btn = tab1.transform.GetChild(0).GetComponent<Button>();
            btn.onClick.AddListener(Button1Click);
            m_tab1_button1_caption = btn.transform.Find("Text").GetComponent<Text>();

            tab2 = m_inventory.Get(3);
            btn = tab2.transform.GetChild(0).GetComponent<Button>();
            btn.onClick.AddListener(Button1Click);
            m_tab2_button1_caption = btn.transform.Find("Text").GetComponent<Text>();
            btn = tab2.transform.GetChild(1).GetComponent<Button>();
            btn.onClick.AddListener(Button2Click);
            m_tab2_button2_caption = btn.transform.Find("Text").GetComponent<Text>();

            tab3 = m_inventory.Get(4);
            btn = tab3.transform.GetChild(0).GetComponent<Button>();
            btn.onClick.AddListener(Button1Click);
            m_tab3_button1_caption = btn.transform.Find("Text").GetComponent<Text>();
            btn = tab3.transform.GetChild(1).GetComponent<Button>();
            btn.onClick.AddListener(Button2Click);
            m_tab3_button2_caption = btn.transform.Find("Text").GetComponent<Text>();
            btn = tab3.transform.GetChild(2).GetComponent<Button>();
            btn.onClick.AddListener(Button3Click);
            m_tab3_button3_caption = btn.transform.Find("Text").GetComponent<Text>();

            // All rows start hidden until Show picks one.
            tab1.SetActive(false);
            tab2.SetActive(false);
            tab3.SetActive(false);
        }

        /// <summary>
        /// Each event is raised only if it has subscribers, so a click with no handler does
        /// nothing.
        /// </summary>
        private void Button1Click()
        {
            if (onButton1Click != null)
            {
                onButton1Click();
            }
        }

        private void Button2Click()
        {
            if (onButton2Click != null)
            {
                onButton2Click();
            }
        }

        private void Button3Click()
        {
            if (onButton3Click != null)
            {
                onButton3Click();
            }
        }

        /// <summary>
        /// Index 0, 1 or 2 activates tab1, tab2 or tab3; any other value changes nothing. Other
        /// tabs are not hidden here, so call Close before switching rows.
        /// </summary>
        public void Show(int index)
        {
            if (index == 0)
            {
                tab1.SetActive(true);
            }
            else if (index == 1)
            {
                tab2.SetActive(true);
            }
            else if (index == 2)
            {
                tab3.SetActive(true);
            }
        }

        public void Close()
        {
            tab1.SetActive(false);
            tab2.SetActive(false);
            tab3.SetActive(false);
        }
    }
}
