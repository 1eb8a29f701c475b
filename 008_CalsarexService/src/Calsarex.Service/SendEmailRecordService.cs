/*
 * Resends the emails logged in a SendEmailRecord and writes the outcome back to that same record.
 * Each resend method loads the record by id, sends one message per recipient through
 * SendEmailHelper with the settings from ConfigHelper, sorts each recipient into success or
 * failure builders, then overwrites the four recipient lists and SendState and saves with one
 * Update at the end. Member ids are stored comma-separated and emails semicolon-separated, and the
 * i-th id is paired with the i-th email, so both lists must stay aligned. Records in SendState 3
 * are routed to ResendLaterEmail, which picks recipients by its own rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calsarex.Domain;
using Calsarex.Repository;
using Calsarex.Framework;
using Calsarex.Language;
using Calsarex.Config;

namespace Calsarex.Service
{
    /// <summary>
    /// Loading by primary key (SingleOrDefault) and saving (base.Update) come through DbBase for
    /// SendEmailRecord rows.
    /// </summary>
    public class SendEmailRecordService : DbBase<SendEmailRecord>
    {
        /// <summary>
        /// 保存日志
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="cmd"></param>
        public void SaveLog(int primaryKey, string cmd)
        {
            // The record is looked up first so the log text can include its title; when no record
            // has this key nothing is logged.
            SendEmailRecord model = SingleOrDefault<SendEmailRecord>(primaryKey);
            if (model != null)
            {
                // Only the delete command is logged, compared ignoring case, so "Delete" and
                // "DELETE" match as well; any other command does nothing.
                if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceFactory.OperateLogService.Save(
                        string.Format("删除邮件发送记录，邮件标题【{0}】", model.Title)
                    );
                }
            }
        }

        /// <summary>
        /// Sends the stored title and content again to every earlier recipient, those that
        /// succeeded and those that failed, and returns this run's success and failure counts. The
        /// old lists are discarded and rebuilt only from this run's results.
        /// </summary>
        public void ResendEmail(int recordId, out int SuccessNum, out int FailNum)
        {
            // Both counters start at zero so they hold a value on every path, including a record
            // with no recipients.
            SuccessNum = FailNum = 0;
            SendEmailRecord modelSendEmailRecord = SingleOrDefault<SendEmailRecord>(recordId);
            //群发邮件时间延迟
            if (modelSendEmailRecord.SendState == 3)
            {
                // Delayed records are handed off with null title and content, so ResendLaterEmail
                // keeps the stored ones; its counts become this method's counts.
                ResendLaterEmail(recordId, out SuccessNum, out FailNum, null, null);
            }
            else
            {
                // Mail server, sender account, password and port are read once and reused for
                // every message in this run.
                Calsarex.Config.Models.EmailConfig email = ConfigHelper.GetEmailConfig();

                // These final id strings stay empty unless at least one member lands in the
                // matching list.
                string sMemberId = "";
                string fMemberId = "";
                // Member-id builders get a trailing comma per entry that is trimmed later; email
                // builders keep their trailing semicolon, so stored email lists end in ';'.
                StringBuilder sb_sMemberId = new StringBuilder();
                StringBuilder sb_fMemberId = new StringBuilder();
                StringBuilder sb_sEmail = new StringBuilder();
                StringBuilder sb_fEmail = new StringBuilder();

                // 再次发送
                switch (modelSendEmailRecord.Category)
                {
                    // 会员发送
                    case 0:
                    // Categories 0 and 1 pair ids and emails by position. Example: ids "7,9" and
                    // emails "a@x;b@y;" split into [7,9] and [a@x,b@y,""]; the loop runs over the
                    // two ids, so only indexes 0 and 1 of the email array are read and the
                    // trailing empty entry is never used.
                    case 1:
                        // The earlier successful group is resent only when both its id list and
                        // its email list are non-empty.
                        if (!modelSendEmailRecord.SuccessMemberIds.IsEmpty() && !modelSendEmailRecord.SuccessEmail.IsEmpty())
                        {
                            string[] smemberIdArray = modelSendEmailRecord.SuccessMemberIds.Split(',');
                            string[] semailArray = modelSendEmailRecord.SuccessEmail.Split(';');
                            if (smemberIdArray.Length > 0 && modelSendEmailRecord.SuccessMemberIds != "")
                            {
                                for (int i = 0; i < smemberIdArray.Length; i++)
                                {
                                    //解析邮件内容
                                    string content = ServiceFactory.MemberService.ParseEmailContent(modelSendEmailRecord.Content, smemberIdArray[i].ToInt());
                                    // Content is personalised for each member by ParseEmailContent
                                    // before sending, and the recipient is the email at the same
                                    // index as the member id.
                                    bool sent = SendEmailHelper.SendEmail(modelSendEmailRecord.Title, content, email.Email, email.Email, email.Password, semailArray[i], email.SMTP, email.Port.ToInt());

                                    // Earlier success or failure no longer matters here: each
                                    // recipient goes into this run's success or failure lists only
                                    // by the result of this send.
                                    if (sent)
                                    {
                                        SuccessNum++;
                                        sb_sMemberId.Append(smemberIdArray[i] + ",");
                                        sb_sEmail.Append(semailArray[i] + ";");
                                    }
                                    else
                                    {
                                        FailNum++;
                                        sb_fMemberId.Append(smemberIdArray[i] + ",");
                                        sb_fEmail.Append(semailArray[i] + ";");
                                    }
                                }
                            }
                        }

                        // The earlier failed group runs through the same loop into the same
                        // builders, so after both loops each entry of both stored lists has been
                        // tried once.
                        if (!modelSendEmailRecord.FailMemberIds.IsEmpty() && !modelSendEmailRecord.FailEmail.IsEmpty())
                        {
                            string[] smemberIdArray = modelSendEmailRecord.FailMemberIds.Split(',');
                            string[] semailArray = modelSendEmailRecord.FailEmail.Split(';');
                            if (smemberIdArray.Length > 0 && modelSendEmailRecord.FailMemberIds != "")
                            {
                                for (int i = 0; i < smemberIdArray.Length; i++)
                                {
                                    //解析邮件内容
                                    string content = ServiceFactory.MemberService.ParseEmailContent(modelSendEmailRecord.Content, smemberIdArray[i].ToInt());
                                    bool sent = SendEmailHelper.SendEmail(modelSendEmailRecord.Title, content, email.Email, email.Email, email.Password, semailArray[i], email.SMTP, email.Port.ToInt());

                                    if (sent)
                                    {
                                        SuccessNum++;
                                        sb_sMemberId.Append(smemberIdArray[i] + ",");
                                        sb_sEmail.Append(semailArray[i] + ";");
                                    }
                                    else
                                    {
                                        FailNum++;
                                        sb_fMemberId.Append(smemberIdArray[i] + ",");
                                        sb_fEmail.Append(semailArray[i] + ";");
                                    }
                                }
                            }
                        }
                        break;
                    // 邮件表发送
                    case 2:
                        // Category 2 has no member ids, so only the email lists are read and the
                        // stored content is sent unchanged, without per-member parsing.
                        if (!modelSendEmailRecord.SuccessEmail.IsEmpty())
                        {
                            string[] semailArray = modelSendEmailRecord.SuccessEmail.Split(';');
                            if (semailArray.Length > 0 && modelSendEmailRecord.SuccessEmail != "")
                            {
                                for (int i = 0; i < semailArray.Length; i++)
                                {
                                    // Empty entries, such as the one after the trailing ';', are
                                    // skipped and counted neither as success nor as failure.
                                    if (semailArray[i] != "")
                                    {
                                        bool sent = SendEmailHelper.SendEmail(modelSendEmailRecord.Title, modelSendEmailRecord.Content, email.Email, email.Email, email.Password, semailArray[i], email.SMTP, email.Port.ToInt());
                                        if (sent)
                                        {
                                            SuccessNum++;
                                            sb_sEmail.Append(semailArray[i] + ";");
                                        }
                                        else
                                        {
                                            FailNum++;
                                            sb_fEmail.Append(semailArray[i] + ";");
                                        }
                                    }
                                }
                            }
                        }
                        // Earlier failed addresses are resent after the successful ones and sorted
                        // into the same two builders.
                        if (!modelSendEmailRecord.FailEmail.IsEmpty())
                        {
                            string[] semailArray = modelSendEmailRecord.FailEmail.Split(';');
                            if (semailArray.Length > 0 && modelSendEmailRecord.FailEmail != "")
                            {
                                for (int i = 0; i < semailArray.Length; i++)
                                {
                                    if (semailArray[i] != "")
                                    {
                                        bool sent = SendEmailHelper.SendEmail(modelSendEmailRecord.Title, modelSendEmailRecord.Content, email.Email, email.Email, email.Password, semailArray[i], email.SMTP, email.Port.ToInt());
                                        if (sent)
                                        {
                                            SuccessNum++;
                                            sb_sEmail.Append(semailArray[i] + ";");
                                        }
                                        else
                                        {
                                            FailNum++;
                                            sb_fEmail.Append(semailArray[i] + ";");
                                        }
                                    }
                                }
                            }
                        }
                        modelSendEmailRecord.Category = 2;
                        break;
                }

                // Trims the trailing comma, e.g. "7,9," becomes "7,9"; the length guard keeps
                // Substring from getting a length of -1 on an empty builder.
                if (sb_sMemberId.Length > 0)
                {
                    sMemberId = sb_sMemberId.ToString().Substring(0, sb_sMemberId.Length - 1);
                }

                if (sb_fMemberId.Length > 0)
                {
                    fMemberId = sb_fMemberId.ToString().Substring(0, sb_fMemberId.Length - 1);
                }

                // State rule: 1 when nothing failed, 0 when something failed and nothing
                // succeeded, 2 when both occurred. A run that found no recipients has FailNum 0
                // and is therefore stored as state 1.
                if (FailNum == 0)
                {
                    modelSendEmailRecord.SendState = 1;
                }
                else if (SuccessNum == 0)
                {
                    modelSendEmailRecord.SendState = 0;
                }
                else
                {
                    modelSendEmailRecord.SendState = 2;
                }
                // The new lists replace the old ones entirely, so a recipient that succeeded
                // before but failed now moves to the failure list.
                modelSendEmailRecord.SuccessEmail = sb_sEmail.ToString();
                modelSendEmailRecord.FailEmail = sb_fEmail.ToString();
                modelSendEmailRecord.SuccessMemberIds = sMemberId;
                modelSendEmailRecord.FailMemberIds = fMemberId;
                // One save after all sends; the counts and lists written here reflect only this
                // run.
                base.Update(modelSendEmailRecord);
            }
        }

        /// <summary>
        /// 再次发送失败邮件时间延迟
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="SuccessNum"></param>
        /// <param name="FailNum"></param>
        public void ResendLaterEmail(int recordId, out int SuccessNum, out int FailNum, string reTitle, string reContent)
        {
            // Resends a delayed record, choosing recipients by category, and returns this run's
            // counts. Unlike the other resend methods, categories 0 and 2 contact only earlier
            // failures, and category 1 takes its recipients from the member group lookup instead
            // of the stored lists.
            FailNum = SuccessNum = 0;
            Calsarex.Config.Models.EmailConfig email = ConfigHelper.GetEmailConfig();

            string sMemberId = "";
            string fMemberId = "";
            StringBuilder sb_sMemberId = new StringBuilder();
            StringBuilder sb_fMemberId = new StringBuilder();
            StringBuilder sb_sEmail = new StringBuilder();
            StringBuilder sb_fEmail = new StringBuilder();

            SendEmailRecord modelSendEmailRecord = SingleOrDefault<SendEmailRecord>(recordId);
            // A non-empty reTitle or reContent replaces the stored text before sending, and
            // because the model is saved at the end the replacement is kept; null or empty leaves
            // the stored text.
            if (!string.IsNullOrEmpty(reTitle))
            {
                modelSendEmailRecord.Title = reTitle;
            }
            if (!string.IsNullOrEmpty(reContent))
            {
                modelSendEmailRecord.Content = reContent;
            }
            switch (modelSendEmailRecord.Category)
            {
                // Category 0 resends only the earlier failed members, pairing FailMemberIds and
                // FailEmail by position.
                case 0:
                    string[] failmemberIdArray = modelSendEmailRecord.FailMemberIds.Split(',');
                    string[] failemailArray = modelSendEmailRecord.FailEmail.Split(';');
                    if (failmemberIdArray.Length > 0 && modelSendEmailRecord.FailMemberIds != "")
                    {
                        for (int i = 0; i < failmemberIdArray.Length; i++)
                        {
                            // Members whose paired email is empty are skipped and counted in
                            // neither total, so they drop out of both stored lists.
                            if (failemailArray[i] == "")
                                continue;
                            //解析邮件内容
                            string content = ServiceFactory.MemberService.ParseEmailContent(modelSendEmailRecord.Content, failmemberIdArray[i].ToInt());
                            bool sent = SendEmailHelper.SendEmail(modelSendEmailRecord.Title, content, email.Email, email.Email, email.Password, failemailArray[i], email.SMTP, email.Port.ToInt());

                            if (sent)
                            {
                                SuccessNum++;
                                sb_sMemberId.Append(failmemberIdArray[i] + ",");
                                sb_sEmail.Append(failemailArray[i] + ";");
                            }
                            else
                            {
                                FailNum++;
                                sb_fMemberId.Append(failmemberIdArray[i] + ",");
                                sb_fEmail.Append(failemailArray[i] + ";");
                            }
                        }
                    }
                    break;
                case 1:
                    // Category 1 ignores the stored lists and asks MemberService for the emails of
                    // the record's MemberGroupId, keyed by member id; the key is used both to
                    // personalise the content and as the stored member id.
                    IDictionary<int, string> dicMember = ServiceFactory.MemberService.GetEmailByMembertype(modelSendEmailRecord.MemberGroupId);

                    foreach (KeyValuePair<int, string> kvp in dicMember)
                    {
                        // Members without an email are skipped and left out of both lists.
                        if (!string.IsNullOrEmpty(kvp.Value))
                        {
                            string content = ServiceFactory.MemberService.ParseEmailContent(modelSendEmailRecord.Content, kvp.Key);
                            bool sent = SendEmailHelper.SendEmail(modelSendEmailRecord.Title, content, email.Email, email.Email, email.Password, kvp.Value, email.SMTP, email.Port.ToInt());

                            if (sent)
                            {
                                SuccessNum++;
                                sb_sMemberId.Append(kvp.Key + ",");
                                sb_sEmail.Append(kvp.Value + ";");
                            }
                            else
                            {
                                FailNum++;
                                sb_fMemberId.Append(kvp.Key + ",");
                                sb_fEmail.Append(kvp.Value + ";");
                            }
                        }
                    }
                    break;
                case 2:
                    // Category 2 resends only the failed addresses; the earlier SuccessEmail is
                    // not carried over, because the record's success list is rewritten below from
                    // this run only.
                    string[] toemailArray = modelSendEmailRecord.FailEmail.Split(';');
                    if (toemailArray.Length > 0 && modelSendEmailRecord.FailEmail != "")
                    {
                        for (int i = 0; i < toemailArray.Length; i++)
                        {
                            if (toemailArray[i] != "")
                            {
                                bool sent = SendEmailHelper.SendEmail(modelSendEmailRecord.Title, modelSendEmailRecord.Content, email.Email, email.Email, email.Password, toemailArray[i], email.SMTP, email.Port.ToInt());
                                if (sent)
                                {
                                    SuccessNum++;
                                    sb_sEmail.Append(toemailArray[i] + ";");
                                }
                                else
                                {
                                    FailNum++;
                                    sb_fEmail.Append(toemailArray[i] + ";");
                                }
                            }
                        }
                    }
                    break;
            }
            // Same trailing-comma trim as in ResendEmail, guarded against an empty builder.
            if (sb_sMemberId.Length > 0)
            {
                sMemberId = sb_sMemberId.ToString().Substring(0, sb_sMemberId.Length - 1);
            }

            if (sb_fMemberId.Length > 0)
            {
                fMemberId = sb_fMemberId.ToString().Substring(0, sb_fMemberId.Length - 1);
            }

            // Only 0, 1 or 2 are assigned here, so the record always leaves state 3 after this
            // call; a run with no recipients ends in state 1.
            if (FailNum == 0)
            {
                modelSendEmailRecord.SendState = 1;
            }
            else if (SuccessNum == 0)
            {
                modelSendEmailRecord.SendState = 0;
            }
            else
            {
                modelSendEmailRecord.SendState = 2;
            }
            modelSendEmailRecord.SuccessEmail = sb_sEmail.ToString();
            modelSendEmailRecord.FailEmail = sb_fEmail.ToString();
            modelSendEmailRecord.SuccessMemberIds = sMemberId;
            modelSendEmailRecord.FailMemberIds = fMemberId;
            base.Update(modelSendEmailRecord);
        }

        /// <summary>
        /// 重发全部邮件
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="SuccessNum"></param>
        /// <param name="FailNum"></param>
        public void ResendAllEmail(int recordId, string title, string content, out int SuccessNum, out int FailNum)
        {
            // Works like ResendEmail but sends the caller's title and content instead of the
            // stored ones, and saves them onto the record.
            SuccessNum = FailNum = 0;
            SendEmailRecord modelSendEmailRecord = SingleOrDefault<SendEmailRecord>(recordId);
            //群发邮件时间延迟
            if (modelSendEmailRecord.SendState == 3)
            {
                // Delayed records pass the new title and content on; ResendLaterEmail applies each
                // one only when it is non-empty.
                ResendLaterEmail(recordId, out SuccessNum, out FailNum, title, content);
            }
            else
            {
                Calsarex.Config.Models.EmailConfig email = ConfigHelper.GetEmailConfig();

                string sMemberId = "";
                string fMemberId = "";
                StringBuilder sb_sMemberId = new StringBuilder();
                StringBuilder sb_fMemberId = new StringBuilder();
                StringBuilder sb_sEmail = new StringBuilder();
                StringBuilder sb_fEmail = new StringBuilder();

                // 再次发送
                switch (modelSendEmailRecord.Category)
                {
                    // 会员发送
                    case 0:
                    case 1:
                        if (!modelSendEmailRecord.SuccessMemberIds.IsEmpty() && !modelSendEmailRecord.SuccessEmail.IsEmpty())
                        {
                            string[] smemberIdArray = modelSendEmailRecord.SuccessMemberIds.Split(',');
                            string[] semailArray = modelSendEmailRecord.SuccessEmail.Split(';');
                            if (smemberIdArray.Length > 0 && modelSendEmailRecord.SuccessMemberIds != "")
                            {
                                for (int i = 0; i < smemberIdArray.Length; i++)
                                {
                                    //解析邮件内容
                                    string contentResend = ServiceFactory.MemberService.ParseEmailContent(content, smemberIdArray[i].ToInt());
                                    // The caller's content, not the stored Content, is parsed for
                                    // each member before sending.
                                    bool sent = SendEmailHelper.SendEmail(title, contentResend, email.Email, email.Email, email.Password, semailArray[i], email.SMTP, email.Port.ToInt());

                                    if (sent)
                                    {
                                        SuccessNum++;
                                        sb_sMemberId.Append(smemberIdArray[i] + ",");
                                        sb_sEmail.Append(semailArray[i] + ";");
                                    }
                                    else
                                    {
                                        FailNum++;
                                        sb_fMemberId.Append(smemberIdArray[i] + ",");
                                        sb_fEmail.Append(semailArray[i] + ";");
                                    }
                                }
                            }
                        }

                        if (!modelSendEmailRecord.FailMemberIds.IsEmpty() && !modelSendEmailRecord.FailEmail.IsEmpty())
                        {
                            string[] smemberIdArray = modelSendEmailRecord.FailMemberIds.Split(',');
                            string[] semailArray = modelSendEmailRecord.FailEmail.Split(';');
                            if (smemberIdArray.Length > 0 && modelSendEmailRecord.FailMemberIds != "")
                            {
                                for (int i = 0; i < smemberIdArray.Length; i++)
                                {
                                    //解析邮件内容
                                    string contentResend = ServiceFactory.MemberService.ParseEmailContent(content, smemberIdArray[i].ToInt());
                                    bool sent = SendEmailHelper.SendEmail(title, contentResend, email.Email, email.Email, email.Password, semailArray[i], email.SMTP, email.Port.ToInt());

                                    if (sent)
                                    {
                                        SuccessNum++;
                                        sb_sMemberId.Append(smemberIdArray[i] + ",");
                                        sb_sEmail.Append(semailArray[i] + ";");
                                    }
                                    else
                                    {
                                        FailNum++;
                                        sb_fMemberId.Append(smemberIdArray[i] + ",");
                                        sb_fEmail.Append(semailArray[i] + ";");
                                    }
                                }
                            }
                        }
                        break;
                    // 邮件表发送
                    case 2:
                        if (!modelSendEmailRecord.SuccessEmail.IsEmpty())
                        {
                            string[] semailArray = modelSendEmailRecord.SuccessEmail.Split(';');
                            if (semailArray.Length > 0 && modelSendEmailRecord.SuccessEmail != "")
                            {
                                for (int i = 0; i < semailArray.Length; i++)
                                {
                                    if (semailArray[i] != "")
                                    {
                                        // Category 2 sends the caller's content unchanged to each
                                        // non-empty address.
                                        bool sent = SendEmailHelper.SendEmail(title, content, email.Email, email.Email, email.Password, semailArray[i], email.SMTP, email.Port.ToInt());
                                        if (sent)
                                        {
                                            SuccessNum++;
                                            sb_sEmail.Append(semailArray[i] + ";");
                                        }
                                        else
                                        {
                                            FailNum++;
                                            sb_fEmail.Append(semailArray[i] + ";");
                                        }
                                    }
                                }
                            }
                        }
                        if (!modelSendEmailRecord.FailEmail.IsEmpty())
                        {
                            string[] semailArray = modelSendEmailRecord.FailEmail.Split(';');
                            if (semailArray.Length > 0 && modelSendEmailRecord.FailEmail != "")
                            {
                                for (int i = 0; i < semailArray.Length; i++)
                                {
                                    if (semailArray[i] != "")
                                    {
                                        bool sent = SendEmailHelper.SendEmail(title, content, email.Email, email.Email, email.Password, semailArray[i], email.SMTP, email.Port.ToInt());
                                        if (sent)
                                        {
                                            SuccessNum++;
                                            sb_sEmail.Append(semailArray[i] + ";");
                                        }
                                        else
                                        {
                                            FailNum++;
                                            sb_fEmail.Append(semailArray[i] + ";");
                                        }
                                    }
                                }
                            }
                        }
                        modelSendEmailRecord.Category = 2;
                        break;
                }

                if (sb_sMemberId.Length > 0)
                {
                    sMemberId = sb_sMemberId.ToString().Substring(0, sb_sMemberId.Length - 1);
                }

                if (sb_fMemberId.Length > 0)
                {
                    fMemberId = sb_fMemberId.ToString().Substring(0, sb_fMemberId.Length - 1);
                }

                // Same state rule as ResendEmail: 1 with no failures, 0 with no successes,
                // otherwise 2.
                if (FailNum == 0)
                {
                    modelSendEmailRecord.SendState = 1;
                }
                else if (SuccessNum == 0)
                {
                    modelSendEmailRecord.SendState = 0;
                }
                else
                {
                    modelSendEmailRecord.SendState = 2;
                }
                // The new title and content are stored even when every send failed, so later
                // resends use them.
                modelSendEmailRecord.Title = title;
                modelSendEmailRecord.Content = content;
                modelSendEmailRecord.SuccessEmail = sb_sEmail.ToString();
                modelSendEmailRecord.FailEmail = sb_fEmail.ToString();
                modelSendEmailRecord.SuccessMemberIds = sMemberId;
                modelSendEmailRecord.FailMemberIds = fMemberId;
                base.Update(modelSendEmailRecord);
            }
        }
        /// <summary>
        /// 重发失败邮件
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="SuccessNum"></param>
        /// <param name="FailNum"></param>
        public void ResendFailEmail(int recordId, string title, string content, out int SuccessNum, out int FailNum)
        {
            // Resends only the earlier failed recipients with the given title and content, keeping
            // earlier successes in the success lists.
            SuccessNum = FailNum = 0;
            SendEmailRecord modelSendEmailRecord = SingleOrDefault<SendEmailRecord>(recordId);
            //群发邮件时间延迟
            if (modelSendEmailRecord.SendState == 3)
            {
                ResendLaterEmail(recordId, out SuccessNum, out FailNum, title, content);
            }
            else {
                Calsarex.Config.Models.EmailConfig email = ConfigHelper.GetEmailConfig();

                string sMemberId = "";
                string fMemberId = "";
                StringBuilder sb_sMemberId = new StringBuilder();
                StringBuilder sb_fMemberId = new StringBuilder();
                StringBuilder sb_sEmail = new StringBuilder();
                StringBuilder sb_fEmail = new StringBuilder();
                //保留之前发送成功的会员与邮件
                if (!modelSendEmailRecord.SuccessMemberIds.IsEmpty()) sb_sMemberId.Append(modelSendEmailRecord.SuccessMemberIds + ",");
                // The old SuccessEmail already ends in ';', so new successes can be appended
                // directly; the member ids got a comma just above, so the later trim still removes
                // a single trailing comma. Example: stored "3,5" and "a@x;b@y;" plus a new success
                // for member 8 at c@z give "3,5,8" and "a@x;b@y;c@z;".
                sb_sEmail.Append(modelSendEmailRecord.SuccessEmail);

                // 再次发送
                switch (modelSendEmailRecord.Category)
                {
                    // 会员发送
                    case 0:
                    // Only the failed group is sent; members that succeeded earlier are not
                    // contacted again.
                    case 1:
                        if (!modelSendEmailRecord.FailMemberIds.IsEmpty() && !modelSendEmailRecord.FailEmail.IsEmpty())
                        {
                            string[] smemberIdArray = modelSendEmailRecord.FailMemberIds.Split(',');
                            string[] semailArray = modelSendEmailRecord.FailEmail.Split(';');
                            if (smemberIdArray.Length > 0 && modelSendEmailRecord.FailMemberIds != "")
                            {
                                for (int i = 0; i < smemberIdArray.Length; i++)
                                {
                                    //解析邮件内容
                                    string contentResend = ServiceFactory.MemberService.ParseEmailContent(content, smemberIdArray[i].ToInt());
                                    bool sent = SendEmailHelper.SendEmail(title, contentResend, email.Email, email.Email, email.Password, semailArray[i], email.SMTP, email.Port.ToInt());

                                    if (sent)
                                    {
                                        SuccessNum++;
                                        sb_sMemberId.Append(smemberIdArray[i] + ",");
                                        sb_sEmail.Append(semailArray[i] + ";");
                                    }
                                    else
                                    {
                                        FailNum++;
                                        sb_fMemberId.Append(smemberIdArray[i] + ",");
                                        sb_fEmail.Append(semailArray[i] + ";");
                                    }
                                }
                            }
                        }
                        break;
                    // 邮件表发送
                    case 2:
                        // Category 2 likewise sends only to the non-empty entries of FailEmail.
                        if (!modelSendEmailRecord.FailEmail.IsEmpty())
                        {
                            string[] semailArray = modelSendEmailRecord.FailEmail.Split(';');
                            if (semailArray.Length > 0 && modelSendEmailRecord.FailEmail != "")
                            {
                                for (int i = 0; i < semailArray.Length; i++)
                                {
                                    if (semailArray[i] != "")
                                    {
                                        bool sent = SendEmailHelper.SendEmail(title, content, email.Email, email.Email, email.Password, semailArray[i], email.SMTP, email.Port.ToInt());
                                        if (sent)
                                        {
                                            SuccessNum++;
                                            sb_sEmail.Append(semailArray[i] + ";");
                                        }
                                        else
                                        {
                                            FailNum++;
                                            sb_fEmail.Append(semailArray[i] + ";");
                                        }
                                    }
                                }
                            }
                        }
                        modelSendEmailRecord.Category = 2;
                        break;
                }

                if (sb_sMemberId.Length > 0)
                {
                    sMemberId = sb_sMemberId.ToString().Substring(0, sb_sMemberId.Length - 1);
                }

                if (sb_fMemberId.Length > 0)
                {
                    fMemberId = sb_fMemberId.ToString().Substring(0, sb_fMemberId.Length - 1);
                }

                // State 0 is chosen only when no success exists at all, counting those carried
                // over from before. Example: one earlier success and one new failure give state 2,
                // not 0.
                if (FailNum == 0)
                {
                    modelSendEmailRecord.SendState = 1;
                }
                else if (sb_sEmail.Length == 0)
                {
                    modelSendEmailRecord.SendState = 0;
                }
                else
                {
                    modelSendEmailRecord.SendState = 2;
                }
                modelSendEmailRecord.Title = title;
                modelSendEmailRecord.Content = content;
                modelSendEmailRecord.SuccessEmail = sb_sEmail.ToString();
                // The failure lists hold only this run's failures, so recipients that now
                // succeeded drop out of them.
                modelSendEmailRecord.FailEmail = sb_fEmail.ToString();
                modelSendEmailRecord.SuccessMemberIds = sMemberId;
                modelSendEmailRecord.FailMemberIds = fMemberId;
                base.Update(modelSendEmailRecord);
            }
        }
    }
}
