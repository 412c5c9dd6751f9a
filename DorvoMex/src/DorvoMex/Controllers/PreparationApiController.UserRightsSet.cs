/*
 * Re-encodes a user's rights blob and keeps groups of user right slots in line with a group's
 * attached levels. setUserRights2 takes the Base64 text in command1, decrypts it to XML and
 * deserializes it into userRights. It hands the object to setUserRights1, then serializes,
 * encrypts and Base64-encodes the result back into the same command1 field. Any failure yields
 * null. setUserRightsK works on count entries of u.R.rights from startRight, using only every
 * other entry as a slot, and reports whether it rewrote them.
 */
using System;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        #region "serveur internalisation"
        private TELREVEXAwesomiumParams setUserRights2(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                string param1 = telrevexParams.command1; //the encoded string containing all the rights 
                byte[] key = System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_KEY1");
                byte[] iv = System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_KEY1");
                // Invalid Base64 throws a FormatException here, which the catch below logs before
                // null is returned.
                byte[] cypher = Convert.FromBase64String(param1);
                string oXmlString = DecryptStringFromBytes(cypher, key, iv);
                // The empty modelStartLevelId elements are removed before deserializing, so the
                // deserializer never sees empty text for those members.
                oXmlString = oXmlString.Replace("<modelStartLevelId></modelStartLevelId>", "");
                oXmlString = oXmlString.Replace("<modelStartLevelId2></modelStartLevelId2>", "");
                userRights ur = new userRights();
                ur = (userRights)v.myTELREVEXHelper.DeserializeObjectString(oXmlString, ur);
                // A failed deserialization is only logged and falls through to the final return
                // null.
                if (ur == null)
                {
                    AjouteDebug("setUserRights2 cannot Deserialize " + oXmlString);
                }
                else
                {
                    userRights ur2 = setUserRights1(ur);
                    // If setUserRights1 gives null, nothing is re-encrypted and the method returns
                    // null.
                    if (ur2 != null)
                    {
                        string serializedXML = SerializeObject(ur2);
                        key = System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_KEY1");
                        iv = System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_KEY1");
                        byte[] encrypted = EncryptStringToBytes(serializedXML, key, iv);
                        if (encrypted == null)
                        {
                            return null;
                        }
                        // The same params object the caller passed in is updated in place and
                        // returned.
                        telrevexParams.command1 = Convert.ToBase64String(encrypted);
                        return telrevexParams;
                    }
                }
            }
            catch (Exception ex)
            {
                // Decryption, deserialization and encryption errors all end here, so callers only
                // see null.
                AjouteDebug("setUserRights2 Exception error:" + ex.Message.ToString());
            }
            return null;
        }

        private bool setUserRightsK(myViewBag v, TELREVEXUser u, System.Collections.Generic.List<int> AttachedLevels, int startRight, int count)
        {
            bool ret = false;
            int i = 0;
            //find the MDBs attaches to user rights
            var attl = new System.Collections.Generic.List<int>();
            // Slots are startRight, startRight+2 and so on below startRight+count. For example,
            // startRight=480 and count=6 give slots 480, 482 and 484. Zero marks an empty slot and
            // is skipped.
            for (i = 0; i < count; i += 2)
            {
                int rightid = u.R.rights[startRight + i];
                if (rightid != 0)
                {
                    ajouteAListeMDB(rightid, ref attl);
                }
            }
            //are there changes between the levels attached to user rights and to group ?
            if (AttachedLevels == null || AttachedLevels.Count == 0)
            {
                //the group has no MDB
                AjouteDebug("SetUserRightsK AttachedLevels.Count == 0 for startRights=" + startRight);
                // The group has no levels, so any filled user slot is zeroed. The result is true
                // only if attl held something.
                if (attl.Count != 0)
                {
                    //the user has mdbs, let's clear them
                    AjouteDebug("SetUserRights P2");
                    for (i = 0; i < count; i += 2)
                    {
                        u.R.rights[startRight + i] = 0;
                    }
                    ret = true;
                }
            }
            else
            {
                AjouteDebug("SetUserRightsK attl.Count=" + attl.Count + " AttachedLevels.Count=" + AttachedLevels.Count + " startRight=" + startRight);
                //there is a mdb for this group of rights. Check for changes
                int id = 0;
                bool doIt = false;
                // A different number of levels forces a rewrite without comparing values.
                if (attl.Count != AttachedLevels.Count)
                {
                    doIt = true;
                }
                else
                {
                    //since group lists are non sorted, we need this approcach
                    for (i = 0; i < AttachedLevels.Count && i < (count / 2); i++)
                    {
                        bool contain = false;
                        for (int j = 0; j < count; j += 2)
                        {
                            if (u.R.rights[startRight + j] == AttachedLevels[i])
                            {
                                contain = true;
                                break;
                            }
                        }
                        if (!contain)
                        {
                            doIt = true; break;
                        }
                    }
                }
                //add changes
                if (doIt)
                {
                    ret = true;//user changed
                               //first clear
                    for (i = 0; i < count; i += 2)
                    {
                        // All slots are zeroed before refilling, so stale ids never survive a
                        // rewrite.
                        u.R.rights[startRight + i] = 0;
                    }
                    i = 0; //the new 
                    // For the 480 range, a level is written only if the access check on its media
                    // name returns non-null. i moves on only after a write, so accepted ids fill
                    // the slots without gaps.
                    if (startRight == 480)
                    {
                        //OBSOLETE. when the group rights changed, the media dir was erased
                        //in the same time the user right attached to the new group rights
                        //so the next code should be unnecessary
                        for (int j = 0; j < AttachedLevels.Count && j < (count / 2); j++)
                        {
                            id = AttachedLevels[j];
                            string mdbname = getFullMediaItemName1(v, id, "");
                            // Trailing backslashes are trimmed from the media name before the
                            // access check.
                            mdbname = mdbname.TrimEnd('\\');
                            AjouteDebug("!!!!!! setUserRights: set attached[" + j + "] id=" + id + " name1=" + mdbname);
                            //Verify that the user has read rights to this MDB
                            if (verifyIfUserCanAccessMedia(v, mdbname, 0, false, null, false) != null)
                            {
                                AjouteDebug("!!!!!! setUserRights added");
                                u.R.rights[startRight + i] = id;
                                i = i + 2;
                            }
                        } //   for (int j = 0; j < AttachedLevels.Count && j < (count / 2); j++)
                    }
                    else
                    {
                        // Other ranges copy the group levels in list order. Anything beyond
                        // count/2 levels is dropped.
                        for (int j = 0; j < AttachedLevels.Count && j < (count / 2); j++)
                        {
                            id = AttachedLevels[j];
                            u.R.rights[startRight + i] = id;
                            i = i + 2;
                        }
                    }
                }//    if (doIt) 
            }
            // The result is true whenever the slots were cleared or rewritten, even if the written
            // values match the old ones.
            return ret;
        }
        #endregion "serveur internalisation"
    }
}
