/*
 * Data for one mail as the mail screens use it: read flag, a type that drives the attachment
 * marker, a title id or title text chosen by isTemplate, coins, reward items, a uid for reward
 * requests and an age in minutes.
 */
using System.Collections.Generic;
using UnityEngine;

public class EmailInfo : TemplateForCell
{
    public int title;
    public int uid;
    public int type; //类型
    public int desc;

    public string titleStr;
    public string descStr;

    public bool isTemplate;


    public int coinNum;

    public List<MailRewardInfo> reward; //item
    public int version; //版本号

    public List<Sprite> sprite;

    public bool hasReadIt; //是否已经读过

    public int time;

    public MailButton button;

    public class MailRewardInfo
    {
        public int rid;
        public Sprite Icon;
        public int num;
    }

    public class MailButton
    {
        public int rid;
        public string url;
    }
}
