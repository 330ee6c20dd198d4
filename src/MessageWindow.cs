/*
 * Shows a bottom-left message box holding up to four text rows, with the newest at the bottom.
 * Start finds the background and label under the anchor and fills every row with a blank entry, so
 * it must run before AddMessage. AddMessage either rewrites the rows with a matching tag or shifts
 * a new row in, then rebuilds the label text, plays a sound and calls Show. Show starts a blink
 * that Update drives through mNewMessage, mFade and mFadeCount. ClearMessages blanks every row and
 * hides the window.
 */
using UnityEngine;
using System;

public class MessageWindow : WindowBase {
    private const int kMaxMessageRows = 4;
    private class MessageRow
    {
        public string tag;
        public string msg;
    }

    private UILabel mLabel;
    private UISprite mBackground;
    private Color mBackgroundColor;
    /// <summary>
    /// Index 0 is the oldest row and the last index is the newest; after Start every slot holds a
    /// row object, and rows are reused rather than replaced.
    /// </summary>
    private MessageRow[] mMessageRows = new MessageRow[kMaxMessageRows];

    private bool mNewMessage = false;
    private bool mFade = false;
    /// <summary>
    /// Counts the fade-outs completed in the current blink.
    /// </summary>
    private int mFadeCount = 0;
    public void Start() {

        GameObject root = Utils.GetBottomLeftAnchorGO();

        mRootGO = Utils.findChildRecurse(Utils.GetBottomLeftAnchorGO(),"MessageWindow");

        float z = mRootGO.transform.localPosition.z;
        mRootGO.transform.localPosition = new Vector3(0f, 0f, z);
        mRootGO.transform.localScale = Vector3.one;

        mBackground = Utils.findChildRecurse(mRootGO,"Background").GetComponent<UISprite>();
        mBackgroundColor = mBackground.color;

        mLabel = Utils.findChildRecurse(mRootGO,"MessageLabel").GetComponent<UILabel>();
        mLabel.text = string.Empty;

        for (int i = 0; i < kMaxMessageRows; i++)
        {
            MessageRow row = new MessageRow();
            row.tag = string.Empty;
            row.msg = null;
            mMessageRows[i] = row;
        }
        Hide();
        
    }

    // Update is called once per frame
    public new void Update () 
    {
        mBackground.color += (mBackgroundColor - mBackground.color) * 3.0f * Time.deltaTime;
        mBackground.color = mBackgroundColor;
        
        if (mNewMessage)
        {
            // Show sets mFade true, so the label first fades out and then back in. Each time alpha
            // reaches 0 the count rises, and once it is 4 the next time alpha reaches 1 the blink
            // stops with the label fully opaque. At 1.5 per second one out-and-in cycle takes
            // about 1.3 seconds.
            if (!mFade)
                mLabel.alpha += 1.5f * Time.deltaTime;
            else
                mLabel.alpha -= 1.5f * Time.deltaTime;
            
            if (mLabel.alpha >= 1.0f)
            {
                mFade = true;
                if (mFadeCount >= 4)
                {
                    mNewMessage = false;
                    mLabel.alpha = 1.0f;
                }

            }
            else if (mLabel.alpha <= 0)
            {
                mFade = false;
                mFadeCount++;
            }
        }
        
	}
    public override void Show()
    {
        if (mRootGO == null)
            return;

        for (int i = 0; i < mMessageRows.Length; i++)
        {
            string s = mMessageRows[i].msg;
            // Rows that are null, empty, a lone space or a lone newline count as blank, so a
            // window whose rows are all blank hides instead of blinking.
            if (s != string.Empty && s != " " && s != "\n" && s != null)
            {
                mNewMessage = true;
                mFadeCount = 0;
                mFade = true;
                base.Show();
                return;
            }
        }
        Hide();
    }
    public void Open()
    {
        Show();
    }
    public void AddMessage(string msg)
    {
        AddMessage(string.Empty, msg);
    }
  
    public void AddMessage(string tag, string msg)
    {
        
        // Ending each message in a newline puts one row per line once the rows are joined.
        if (!msg.EndsWith("\n"))
            msg += "\n";

        bool tagPresent = false;
        foreach (MessageRow m in mMessageRows)
        {
            // A tagged message replaces the rows carrying its tag; an untagged one always shifts
            // in as a row of its own.
            if (tag != string.Empty && m.tag == tag)
            {
                tagPresent = true;
                m.msg = msg;
            }
        }
        if (!tagPresent)
        {
            // Drops row 0, so rows A, B, C, D plus an untagged E become B, C, D, E.
            for (int i = 0; i < mMessageRows.Length -1;i++)
            {
                mMessageRows[i].tag = mMessageRows[i + 1].tag;
                mMessageRows[i].msg = mMessageRows[i + 1].msg;
            }
            mMessageRows[kMaxMessageRows - 1].tag = tag;
            mMessageRows[kMaxMessageRows - 1].msg = msg;
        }
        InternalShowMessage();
        SoundBank.playSound2d(Vector3.zero,(int)SFXNames.GUI_MessageWindow,1.0f,false);

        Show();
        mBackground.color = new Color(1, 1, 1, 0.7f);

    }

    private void InternalShowMessage()
    {
        string allMessages = string.Empty;
        foreach (MessageRow m in mMessageRows)
        {
            // Rows still null since Start add nothing, so only filled rows appear.
            allMessages += m.msg;
        }
        mLabel.text = allMessages;
    }

    public void ClearMessages()
    {
        for (int i = 0; i < mMessageRows.Length; i++)
        {
            mMessageRows[i].tag = string.Empty;
            // Empty strings make Show treat every row as blank.
            mMessageRows[i].msg = string.Empty;
        }
        Hide();
    }

}
