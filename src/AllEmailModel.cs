/*
 * Keeps the mailbox's list of EmailInfo entries in step with the mail data held by the chiji proxy
 * model. InitContainer creates the lists, subscribes to the proxy's update events, loads the fixed
 * mails named in the game config, sorts them and counts unread entries; ClearMQWhileClose removes
 * the same subscriptions. Each subscribed update rebuilds the whole list through SetRewardEmails
 * and carries read flags across by a uid and title key. Entries are typed -1 for config mails, 11
 * for mails without goods and 12 for mails with goods, and the delete and reward helpers filter on
 * these codes into cached lists that later calls act on.
 */
using System.Collections.Generic;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using io.dranonix.chiji.fbs;

public class AllEmailModel : TemplateForContainer<AllEmailModel, EmailInfo>, IContainerManager
{
    /// <summary>
    /// Working sets taken from elementList: unread entries, read mails without goods, and mails
    /// with goods. They are null after ClearConitainer, so any method that uses them needs
    /// InitContainer to run again first.
    /// </summary>
    private List<EmailInfo> hasNotRead;
    private List<EmailInfo> deleteEmails;
    private List<EmailInfo> emailsWithCoins;

    public AllEmailModel()
    {
    }

    public override void InitContainer()
    {
        // SetDate runs before the base initialisation, creating elementList and filling it with
        // the config mails.
        SetDate();
        base.InitContainer();
    }

    private void SetDate()
    {
        elementList = new List<EmailInfo>();
        hasNotRead = new List<EmailInfo>();
        deleteEmails = new List<EmailInfo>();
        emailsWithCoins = new List<EmailInfo>();


        // One rebuild handler is attached to five proxy event ids; ClearMQWhileClose must detach
        // each one with the same delegate, or the handlers stay attached to this instance.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[26001].BubbleEventHandler +=
            SetRewardEmails;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[26002].BubbleEventHandler +=
            SetRewardEmails;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[26005].BubbleEventHandler +=
            SetRewardEmails;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[26008].BubbleEventHandler +=
            SetRewardEmails;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[26009].BubbleEventHandler +=
            SetRewardEmails;

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[26010].BubbleEventHandler += MailTrigger;

        // Only config mails are loaded here; mails from the proxy arrive later through
        // SetRewardEmails. Sorting comes before InitHasReadIt, so hasNotRead follows the sorted
        // order.
        SetFirstEmail();
        SortContainer();
        InitHasReadIt();
    }

    public override void ClearMQWhileClose()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[26001].BubbleEventHandler -= SetRewardEmails;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[26002].BubbleEventHandler -= SetRewardEmails;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[26005].BubbleEventHandler -= SetRewardEmails;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[26008].BubbleEventHandler -= SetRewardEmails;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[26009].BubbleEventHandler -= SetRewardEmails;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[26010].BubbleEventHandler -= MailTrigger;
        base.ClearMQWhileClose();
    }

    private void MailTrigger(ProxyModelUpdateEvent bubbleEvent)
    {
        var goodsExchangePackDto =
            ProxyModelManager.instance.chijiProxyModelHandler().MailDataPM().mailGainTrigger;
        for (var i = 0; i < goodsExchangePackDto.Goods.Count; i++)
        {
        }
    }

    public override void ClearConitainer()
    {
        // The null checks let this run twice, or before InitContainer, without throwing.
        if (hasNotRead != null)
        {
            hasNotRead.Clear();
            hasNotRead = null;
        }
        if (deleteEmails != null)
        {
            deleteEmails.Clear();
            deleteEmails = null;
        }
        if (emailsWithCoins != null)
        {
            emailsWithCoins.Clear();
            emailsWithCoins = null;
        }
        base.ClearConitainer();
    }

    private void SetRewardEmailsInit()
    {
        var mail = ProxyModelManager.instance.chijiProxyModelHandler().MailDataPM();
        var notGainedRewardMails = mail.notGainedRewardMails;
        var rewardMailData = mail.rewardMailData;

        // Each uid still marked as not gained is matched against the full mail list. A uid with no
        // matching record produces no entry, and a uid listed twice produces two entries.
        for (var i = 0; i < notGainedRewardMails.NotGainRewardMails.Count; i++)
        {
            var email = new EmailInfo();

            for (var j = 0; j < rewardMailData.Mails.Count; j++)
            {
                var replaceData = rewardMailData.Mails[j];
                if (notGainedRewardMails.NotGainRewardMails[i] == replaceData.Uid)
                {
                    // The template is looked up for every mail, template or not, because the rid
                    // and the button always come from it.
                    var mailid = Chiji.Game.Data.StaticDataManager.instance.GetMailTemplate(replaceData.Rid);
                    email.isTemplate = replaceData.IsTemplate;
                    email.SetRid(mailid.Rid);
                    email.hasReadIt = false;
                    email.uid = replaceData.Uid;

                    // Template mails take the static text and int.MaxValue as time, so they sort
                    // after dated mails. Other mails put their own title and content in the string
                    // fields and leave title unset.
                    if (replaceData.IsTemplate)
                    {
                        email.title = mailid.Title;
                        email.desc = mailid.Overview;
                        email.type = mailid.MailType;
                        email.time = int.MaxValue;
                    }
                    else
                    {
                        email.titleStr = replaceData.Title;
                        email.descStr = replaceData.Content;
                        email.time = replaceData.EffectTime;
                    }

                    // The type set from the template above is overwritten here: 12 when there is
                    // at least one goods entry, and 11 when Attach or its goods are null or empty.
                    // GetDeleteEmails and GetAllRewardEmails filter on these codes.
                    if (replaceData.Attach != null && replaceData.Attach.Goods != null &&
                        replaceData.Attach.Goods.Count > 0)
                    {
                        email.type = 12;
                        email.reward = new List<EmailInfo.MailRewardInfo>();
                        for (var k = 0; k < replaceData.Attach.Goods.Count; k++)
                        {
                            var rewardInfo = new EmailInfo.MailRewardInfo();
                            rewardInfo.rid = replaceData.Attach.Goods[k].Rid;
                            rewardInfo.Icon = UISpriteUtility.GetItemSprite(rewardInfo.rid);
                            rewardInfo.num = replaceData.Attach.Goods[k].Count;
                            email.reward.Add(rewardInfo);
                        }
                    }
                    else
                    {
                        email.type = 11;
                        email.reward = null;
                    }

                    // Only the template's first button is used.
                    if (mailid.ButtonLength > 0)
                    {
                        if (mailid.Button(0).HasValue)
                        {
                            var mailButton = new EmailInfo.MailButton();
                            mailButton.rid = mailid.Button(0).Value.Title;
                            mailButton.url = mailid.Button(0).Value.Url;
                            email.button = mailButton;
                        }
                    }

                    AddElement(email);
                    // Stops at the first matching record, so one not-gained uid adds at most one
                    // entry.
                    break;
                }
            }
        }


        // Listeners get the list right after loading, before SetRewardEmails restores read flags
        // and sorts it.
        EventManager.instance.BroadCast(EventID.MailBox_Closed,
            TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance()
                .GetAllElement());
    }

    public void SetRewardEmails(ProxyModelUpdateEvent bubbleevent)
    {
        // Read state lives only on the EmailInfo objects, and the rebuild discards them, so read
        // keys are saved first and applied to the new objects. For example, a read entry with uid
        // 42 gives the key "42|" plus its title, and the rebuilt entry with that uid and title is
        // marked read again.
        var readKeys = new HashSet<string>();
        for (var i = 0; i < GetAllElementCount(); i++)
        {
            if (elementList[i].hasReadIt)
            {
                readKeys.Add(ReadKey(elementList[i]));
            }
        }
        ClearAllElement();
        SetFirstEmail();
        SetRewardEmailsInit();
        for (var i = 0; i < GetAllElementCount(); i++)
        {
            if (readKeys.Contains(ReadKey(elementList[i])))
            {
                elementList[i].hasReadIt = true;
            }
        }
        SortContainer();
    }

    /// <summary>
    /// All config mails have uid -1, and non-template mails leave title unset. The key therefore
    /// tells config mails apart by title and non-template mails by uid.
    /// </summary>
    private static string ReadKey(EmailInfo email)
    {
        return email.uid + "|" + email.title;
    }

    public void SetFirstEmail()
    {
        //读取邮件模板
        var initMails = Chiji.Game.Data.StaticDataManager.instance.GetGameConfig().InitMails.Split(',');
        // InitMails is a comma-separated list of template rids, so "3,5" creates entries from
        // templates 3 and 5. Any entry that is not a number, including an empty one, makes
        // Convert.ToInt32 throw.
        for (var i = 0; i < initMails.Length; i++)
        {
            var rid = System.Convert.ToInt32(initMails[i]);
            var email = new EmailInfo();
            var mailid = Chiji.Game.Data.StaticDataManager.instance.GetMailTemplate(rid);
            email.SetRid(mailid.Rid);
            email.title = mailid.Title;
            email.desc = mailid.Overview;
            // Type -1 keeps config mails out of both the deletable list (type 11) and the reward
            // list (type 12).
            email.type = -1;
            email.time = int.MaxValue; //一个比较大的时间 试图永久显示
            email.reward = null;
            email.coinNum = 0;
            email.hasReadIt = false;
            email.isTemplate = true;
            email.uid = -1;

            if (mailid.ButtonLength > 0)
            {
                if (mailid.Button(0).HasValue)
                {
                    var mailButton = new EmailInfo.MailButton();
                    mailButton.rid = mailid.Button(0).Value.Title;
                    mailButton.url = mailid.Button(0).Value.Url;
                    email.button = mailButton;
                }
            }


            AddElement(email);
        }
    }

    private void InitHasReadIt()
    {
        // The list is rebuilt from scratch, so the count reflects flags changed since the last
        // call.
        hasNotRead.Clear();
        for (var i = 0; i < GetAllElementCount(); i++)
        {
            if (!elementList[i].hasReadIt)
            {
                hasNotRead.Add(elementList[i]);
            }
        }
    }

    public int GetHasNotRead()
    {
        InitHasReadIt();
        return hasNotRead.Count;
    }

    public List<EmailInfo> GetDeleteEmails()
    {
        // The cached list is recomputed on each call. DeleteEmailsReal deletes whatever the list
        // held after the last call, so call this first.
        deleteEmails.Clear();
        for (var i = 0; i < GetAllElementCount(); i++)
        {
            if (elementList[i].type == 11 && elementList[i].hasReadIt) //无附件的邮件 且已读
            {
                deleteEmails.Add(elementList[i]);
            }
        }

        return deleteEmails;
    }

    public void DeleteEmailsReal()
    {
        // Uses the list from the last GetDeleteEmails call without scanning elementList again.
        for (var i = 0; i < deleteEmails.Count; i++)
        {
            DeleteElement(deleteEmails[i]);
        }
    }

    public void ClearAllRewardEmails()
    {
        GetAllRewardEmailsNotCreate().Clear();
    }

    public List<EmailInfo> GetAllRewardEmails()
    {
        // The cached list is cleared before refilling, so repeated calls do not collect
        // duplicates.
        ClearAllRewardEmails();

        for (var i = 0; i < GetAllElementCount(); i++)
        {
            if (elementList[i].type == 12)
            {
                emailsWithCoins.Add(elementList[i]);
            }
        }

        return GetAllRewardEmailsNotCreate();
    }

    /// <summary>
    /// Returns the list as GetAllRewardEmails last filled it.
    /// </summary>
    public List<EmailInfo> GetAllRewardEmailsNotCreate()
    {
        return emailsWithCoins;
    }

    public void DeleteRewardEmail()
    {
        // Deletes the mails collected by the last GetAllRewardEmails call. The cached list itself
        // is not cleared here.
        for (var i = 0; i < GetAllRewardEmailsNotCreate().Count; i++)
        {
            DeleteElement(emailsWithCoins[i]);
        }
    }

    protected override int GetComparer(EmailInfo t1, EmailInfo t2)
    {
        // Smaller times rank first, so mails with int.MaxValue rank after every dated mail.
        return t1.time.CompareTo(t2.time);
    }
}
