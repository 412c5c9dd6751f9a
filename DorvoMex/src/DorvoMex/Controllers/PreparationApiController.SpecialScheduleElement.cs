/*
 * Appends a fixed sequence of SEItem entries to se._seil, choosing the sequence from the special
 * argument (1 and 3 share one; 2, 4, 5, 6, 7 and 8 each have their own; any other value adds
 * nothing). Every entry gets CompteurSEI 0, the element's CompteurSE as SEID, a typeSEI, an order
 * value, a MediaItemID and usually a '¤'-separated _condSEI string. It is then passed by ref to
 * creeSEItemSQL together with v.telrevexUser.Compteur, and only after that added to the list. Most
 * sequences end with a typeSEI 5 entry whose MediaItemID is gp.var1, while other gp fields and
 * special1 either fill parts of the _condSEI strings or select among fixed MediaItemIDs. Cases 4
 * and 8 first resolve media items by name and skip the dependent entry when a lookup returns null.
 * Exceptions raised in the body are caught and handed to AjouteDebug, so a failure can leave
 * se._seil partly filled.
 */
using System;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Builds the item list for one special element. The item list lives in se._seil, and every
        /// new item's SEID is taken from se.CompteurSE, so the caller must already have given se a
        /// CompteurSE before calling. se is passed by ref but never reassigned here. special picks
        /// the branch. special1 is read only in cases 2 and 5, where a value of 0 is replaced by a
        /// per-case default. Because special1 is a plain value parameter, that replacement is not
        /// seen by the caller. Nothing is returned; the only results are the appended items and
        /// whatever creeSEItemSQL does with each one.
        /// </summary>
        private void creeSElementSpecial(myViewBag v, ref SElement se, int special, int special1, TELREVEXAwesomiumParams gp)
        {
            // The whole switch sits inside one try. Any exception from a lookup, from
            // creeSEItemSQL or from a null gp ends the method at that point. Items added before
            // the failure stay in se._seil, and the remaining items of that branch are not
            // created.
            try
            {
                // Passes the chosen branch number to AjouteDebug before anything else runs, so a
                // trace exists even when special matches no case.
                AjouteDebug("creeSElementSpecial special=" + special);
                // This null test guards only the following trace line. Every case body reads gp
                // members directly, so a null gp throws at its first access inside the case and is
                // handled by the catch at the end. In case 1 that happens after the first item has
                // already been added.
                if (gp != null)
                {
                    AjouteDebug("creeSElementSpecial gp.var1=" + gp.var1);
                }

                // Handled values are 1 to 8. There is no default branch, so any other special
                // value leaves se._seil unchanged and produces only the two trace lines above.
                switch (special)
                {
                    // Cases 1 and 3 fall into the same block and produce the same four items,
                    // ordered 0 to 3.
                    case 1:
                    case 3:
                    {
                        //creates the special part "heure de l'EN" "Les repas" "Les actus TELREVEX"

                        var seiHeure = new SEItem();
                        // Every item in this method starts with CompteurSEI 0 and gets its SEID
                        // before creeSEItemSQL runs, so that call sees the item fully populated.
                        seiHeure.CompteurSEI = 0;
                        seiHeure.MediaItemID = 54999;
                        seiHeure.typeSEI = 3;
                        seiHeure.order = 0;
                        // A fixed _condSEI string. As in the rest of the method, it is a series of
                        // comma pairs separated by '¤', and here it ends with an empty trailing
                        // field.
                        seiHeure._condSEI = "61430,1¤0,0¤0,0¤0,0¤¤";
                        // Links the item to the element being filled. All items created in this
                        // method take se.CompteurSE the same way.
                        seiHeure.SEID = se.CompteurSE;
                        // The item is passed by ref, so creeSEItemSQL may replace or modify the
                        // instance. The reference added to the list on the next line is whatever
                        // the variable holds after the call returns.
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref seiHeure, v.telrevexUser.Compteur);
                        // The item is added only after creeSEItemSQL returns. If that call throws,
                        // this item is not added and the catch ends the method.
                        se._seil.Add(seiHeure);

                        // Second item of cases 1 and 3. Its _condSEI depends on gp.var2, while its
                        // MediaItemID and order are fixed.
                        var seiRepas = new SEItem();
                        seiRepas.CompteurSEI = 0;
                        seiRepas.MediaItemID = 703;
                        seiRepas.typeSEI = 3;
                        seiRepas.order = 1;
                        // Only the test gp.var2 == 0 matters. Zero selects the first string, and
                        // any other value, negative or positive, selects the second. gp.var2
                        // itself is never copied into the string.
                        if (gp.var2 == 0)
                        {
                            seiRepas._condSEI = "0,¤17448,0¤0,0¤0,0¤¤";
                        }
                        else
                        {
                            seiRepas._condSEI = "0,¤50066,0¤0,0¤0,0¤¤";

                        }

                        seiRepas.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref seiRepas, v.telrevexUser.Compteur);
                        se._seil.Add(seiRepas);

                        // Third item. Its fixed _condSEI carries the text "slide" and a value of 2
                        // in its first field instead of a numeric pair.
                        var seiActus = new SEItem();
                        seiActus.CompteurSEI = 0;
                        seiActus.MediaItemID = 698;
                        seiActus.typeSEI = 3;
                        seiActus.order = 2;
                        seiActus._condSEI = "0,slide, 2¤0,0¤0,0¤0,0¤¤";
                        seiActus.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref seiActus, v.telrevexUser.Compteur);
                        se._seil.Add(seiActus);

                        // Last item of cases 1 and 3. Its MediaItemID comes straight from gp.var1
                        // and no _condSEI is set, so the string stays at whatever SEItem
                        // initialises it to. The typeSEI is 5 rather than the 3 used by the three
                        // items before it.
                        var seiEN = new SEItem();
                        seiEN.CompteurSEI = 0;
                        seiEN.MediaItemID = gp.var1;
                        seiEN.typeSEI = 5;
                        // With this item the block yields orders 0, 1, 2 and 3, one per item, in
                        // the same order they were added to the list.
                        seiEN.order = 3;
                        seiEN.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref seiEN, v.telrevexUser.Compteur);
                        se._seil.Add(seiEN);

                        break;
                    }
                    // Case 2 builds nine items. First comes a command item resolved by name, then
                    // five items sharing MediaItemID 3252 with different labels in _condSEI, then
                    // a 703 item, and last the gp.var1 playlist item at order 7.
                    case 2:
                    { //created the Android interactive solution in the new style


                        // The doubled backslashes are C# string escapes, so the name passed on is
                        // commands\Android\SetLegalParameters.xml with single backslashes. Case 5
                        // uses the same name.
                        string commandName = "commands\\Android\\SetLegalParameters.xml";
                        // The value returned by getIDFromName is used directly as the first item's
                        // MediaItemID. No check is made on it here, so whatever it returns for an
                        // unmatched name is stored as is.
                        int commandId = getIDFromName(v, commandName);
                        // Traces the resolved command id together with gp.var3 and gp.var4. Only
                        // gp.var3 is used by this case's items.
                        AjouteDebug("createLegalSolution5 commandId=" + commandId + " gp.var3=" + gp.var3 + " gp.var4=" + gp.var4);
                        
                        //ACTION ON VOLUME...
                        var se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        se0.MediaItemID = commandId;
                        se0.typeSEI = 3;
                        se0.order = 0;
                        // gp.var3 is concatenated into the first field. For example, gp.var3 = 12
                        // gives "0,12¤0,0¤0,0¤0,0¤¤", and a negative value keeps its minus sign
                        // inside the string.
                        se0._condSEI = "0," + gp.var3 + "¤0,0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);
                        
                        //OPEN DOC VIEWER...
                        se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        // This and the next four items all use MediaItemID 3252 with typeSEI 3.
                        // They differ only in the label and fixed number placed in the first two
                        // fields of _condSEI.
                        se0.MediaItemID = 3252;
                        se0.typeSEI = 3;
                        se0.order = 1;
                        // The label DocViewer is paired with a fixed number. Case 5 builds the
                        // same item with a different number.
                        se0._condSEI = "0,DocViewer¤484263,0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);

                        se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        se0.MediaItemID = 3252;
                        se0.typeSEI = 3;
                        // This item and the two after it all get order 3, and no item in case 2
                        // gets order 2 or 6. The full sequence of order values in this case is 0,
                        // 1, 3, 3, 3, 4, 5, 7.
                        se0.order = 3;
                        se0._condSEI = "0,ALERT¤484262,0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);

                        
                        se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        se0.MediaItemID = 3252;
                        se0.typeSEI = 3;
                        se0.order = 3;
                        se0._condSEI = "0,KEYBOARD¤484251,0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);
                        
                        se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        se0.MediaItemID = 3252;
                        se0.typeSEI = 3;
                        se0.order = 3;
                        se0._condSEI = "0,KEYBOARD_ACC¤484252,0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);


                        //BACK INTERACTIVE MODE...
                        se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        se0.MediaItemID = 3252;
                        se0.typeSEI = 3;
                        se0.order = 4;
                        // A zero special1 is swapped for this case's fixed default before it is
                        // written into the string. For example, special1 = 0 yields
                        // "0,INTERACTIVE¤484217,0¤0,0¤0,0¤¤", while special1 = 500 yields
                        // "0,INTERACTIVE¤500,0¤0,0¤0,0¤¤".
                        if (special1 == 0)
                        {
                            special1 = 484217;
                        }
                        se0._condSEI = "0,INTERACTIVE¤" + special1 + ",0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);

                        //BACK TO ROOT FOLDER
                        se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        // The MediaItemID is 703, the same as the second item of cases 1 and 3.
                        // Here the first field is "0,0" and the fixed number sits in the second
                        // field.
                        se0.MediaItemID = 703;
                        se0.typeSEI = 3;
                        se0.order = 5;
                        se0._condSEI = "0,0¤85170,0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);


                        //FINALLY READ THE PLAYLIST
                        var seiEN = new SEItem();
                        seiEN.CompteurSEI = 0;
                        seiEN.MediaItemID = gp.var1;
                        seiEN.typeSEI = 5;
                        seiEN.order = 7;
                        seiEN.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref seiEN, v.telrevexUser.Compteur);
                        se._seil.Add(seiEN);

                        break;
                    }
                    // Case 5 follows the shape of case 2 with different fixed numbers. It uses the
                    // same command name and gp.var3 for its first item, adds a QRPopup item at
                    // order 2, has a single ALERT item and no KEYBOARD items, and inserts an extra
                    // 422 item at order 6 before the playlist. Its orders run 0 to 7 with no
                    // repeats.
                    case 5:
                    {
                        //created the PDF Viewer interactive solution in the new style
                        string commandName = "commands\\Android\\SetLegalParameters.xml";
                        // The same path as in case 2, resolved again by the same getIDFromName
                        // call. The resulting id becomes the MediaItemID of the order 0 item.
                        int commandId = getIDFromName(v, commandName);
                        AjouteDebug("createLegalSolution5 commandId=" + commandId + " gp.var3=" + gp.var3 + " gp.var4=" + gp.var4);

                        //ACTION ON VOLUME...
                        var se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        se0.MediaItemID = commandId;
                        se0.typeSEI = 3;
                        se0.order = 0;
                        // Built exactly as in case 2. For example, gp.var3 = 7 gives
                        // "0,7¤0,0¤0,0¤0,0¤¤".
                        se0._condSEI = "0," + gp.var3 + "¤0,0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);

                        //OPEN DOC VIEWER...
                        se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        se0.MediaItemID = 3252;
                        se0.typeSEI = 3;
                        se0.order = 1;
                        // The DocViewer label is paired here with a number that differs from the
                        // one in case 2.
                        se0._condSEI = "0,DocViewer¤480327,0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);

                        //OPEN QR CODE ON DOCVIEWER...
                        se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        se0.MediaItemID = 3252;
                        se0.typeSEI = 3;
                        se0.order = 2;
                        // The QRPopup item fills order 2, which case 2 leaves unused.
                        se0._condSEI = "0,QRPopup¤442359,0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);

                        se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        se0.MediaItemID = 3252;
                        se0.typeSEI = 3;
                        se0.order = 3;
                        se0._condSEI = "0,ALERT¤480330,0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);

                        
                        se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        se0.MediaItemID = 3252;
                        se0.typeSEI = 3;
                        se0.order = 4;
                        // The same zero-default rule as case 2, with a different default. special1
                        // = 0 becomes 480358 in the INTERACTIVE string, and any non-zero special1
                        // is written unchanged.
                        if (special1 == 0)
                        {
                            special1 = 480358;
                        }
                        se0._condSEI = "0,INTERACTIVE¤" + special1 + ",0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);

                        //BACK TO ROOT FOLDER
                        se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        se0.MediaItemID = 703;
                        se0.typeSEI = 3;
                        se0.order = 5;
                        // The 703 item again puts its fixed number in the second field, here a
                        // different number from case 2's.
                        se0._condSEI = "0,0¤575128,0¤0,0¤0,0¤¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);

                        se0 = new SEItem();
                        se0.CompteurSEI = 0;
                        // Unlike the other fixed items here, this _condSEI begins with a path,
                        // GD\borne\borne.xml after unescaping, followed by four number pairs each
                        // ending in ",1". No gp value is used.
                        se0.MediaItemID = 422;
                        se0.typeSEI = 3;
                        se0.order = 6;
                        se0._condSEI = "GD\\borne\\borne.xml¤480494,1¤480495,1¤480495,1¤480496,1¤";
                        se0.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                        se._seil.Add(se0);


                        // The playlist item at order 7 again comes last, with gp.var1 as
                        // MediaItemID, typeSEI 5 and no _condSEI.
                        var seiEN5 = new SEItem();
                        seiEN5.CompteurSEI = 0;
                        seiEN5.MediaItemID = gp.var1;
                        seiEN5.typeSEI = 5;
                        seiEN5.order = 7;
                        seiEN5.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref seiEN5, v.telrevexUser.Compteur);
                        se._seil.Add(seiEN5);

                        break;
                    }
                    // Case 4 numbers its items with a running counter instead of fixed orders. It
                    // adds an optional fade item, then zero or more items chosen by the text in
                    // gp.command2, and then, unless a branch cleared doitNormal, the gp.var1
                    // playlist item.
                    case 4:
                    {
                        //first the fade

                        SEItem se0;
                        // Looks up a root id from myCompanyID with the value 3. That id is the
                        // starting point for the chain of name lookups below.
                        int companyRootId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getRootMediaItemIDSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, 3);
                        // "Principales" is searched by name starting from the root id. A null
                        // result skips the whole fade block, including the two nested lookups.
                        MediaItems miTELREVEX = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL("Principales", companyRootId, 3, false);
                        MediaItems actionInteractive = null;
                        MediaItems miCommandsAndroid = null;
                        // A running order counter. Each added item takes the current value through
                        // order++, and the counter then moves up by one, so the orders form a
                        // gap-free sequence from 0 in the order the items are created.
                        var order = 0;
                        if (miTELREVEX != null)
                        {
                            AjouteDebug("creeSElementSpecial  miCom!=null");
                            // The second lookup starts from the previous result's compteur, so
                            // "Android" is searched relative to the "Principales" item found
                            // above.
                            miCommandsAndroid = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL("Android", miTELREVEX.compteur, 3, false);
                            if (miCommandsAndroid != null)
                            {
                                AjouteDebug("creeSElementSpecial  miCom2!=null");
                                // The third lookup, for "ImagesTransition.xml", starts from the
                                // "Android" result. Only when all three lookups return non-null is
                                // the fade item created.
                                actionInteractive = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL("ImagesTransition.xml", miCommandsAndroid.compteur, 3, false);
                                if (actionInteractive != null)
                                {
                                    AjouteDebug("creeSElementSpecial  miCom1!=null");
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = actionInteractive.compteur;
                                    se0.typeSEI = 3;
                                    // The post-increment hands out the value before increasing it.
                                    // When the fade item exists it takes order 0 and the next item
                                    // starts at 1; when it does not, the first item created below
                                    // takes 0.
                                    se0.order = order++;
                                    // The only _condSEI in this method that consists of a single
                                    // pair with no '¤' separators.
                                    se0._condSEI = "0,fade";
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                            }
                        }

                        // Starts true. Only the "Roulette" and "Motion Detection" branches set it
                        // to false, and that suppresses the trailing gp.var1 playlist item.
                        bool doitNormal = true;
                        // An empty command2 skips every branch. A null command2 passes this test,
                        // but C# string == returns false for null against every literal below, so
                        // nothing is added and doitNormal stays true. Text that matches no literal
                        // behaves the same way.
                        if (gp.command2 != "")
                        {
                            AjouteDebug("creeSElementSpecial  gp.command2=" + gp.command2);
                            // The branches below are separate ifs with no else. All the literals
                            // are distinct and the comparisons are exact and case-sensitive, so at
                            // most one branch adds items. The playlist item is still added
                            // afterwards unless that branch cleared doitNormal.
                            if (gp.command2 == "One landscape monitor cut in 2 parts")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 36720;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                // Writes the layout path followed by gp.var2 with ",5". For
                                // example, gp.var2 = 40 gives
                                // "NORVANIX/multizones/paysage/2Z_portrait.xml¤40,5¤". The
                                // three-part variants below add gp.var3 in the same form.
                                se0._condSEI = "NORVANIX/multizones/paysage/2Z_portrait.xml¤" + gp.var2 + ",5¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                            }
                            if (gp.command2 == "One landscape monitor cut in 3 parts")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 36720;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                // The three-zone landscape string carries two values. For example,
                                // gp.var2 = 40 and gp.var3 = 41 give
                                // "...3Z_portrait.xml¤40,5¤41,5¤".
                                se0._condSEI = "NORVANIX/multizones/paysage/3Z_portrait.xml¤" + gp.var2 + ",5¤" + gp.var3 + ",5¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                            }
                            if (gp.command2 == "One portrait monitor cut in 2 parts")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 36720;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                // Same item shape as the landscape variants, using the portrait
                                // path and a single gp.var2 value.
                                se0._condSEI = "NORVANIX/multizones/portrait/P2Z_landscape.xml¤" + gp.var2 + ",5¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                            }
                            if (gp.command2 == "One portrait monitor cut in 3 parts")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 36720;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                se0._condSEI = "NORVANIX/multizones/portrait/P3Z_landscape.xml¤" + gp.var2 + ",5¤" + gp.var3 + ",5¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                            }
                            // Creates two items. The first repeats the fixed 54999 item from cases
                            // 1 and 3. The second uses typeSEI 0 and sets no _condSEI. Both take
                            // consecutive values from the counter.
                            if (gp.command2 == "Chiffres Magasin")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 54999;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "61430,1¤0,0¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 435457;
                                se0.typeSEI = 0;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                            }
                            // doitNormal is cleared before any item is built. Even if creating an
                            // item below throws, that flag no longer matters, because the catch
                            // ends the method.
                            if (gp.command2 == "Roulette")
                            {
                                doitNormal = false;
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                // Concatenating the integer literal simply inserts its digits, so
                                // the result is "0,POPUP¤453713,5¤0,0¤0,0¤¤" regardless of gp.
                                // Unlike the similar items around it, this string does not use
                                // gp.var2.
                                se0._condSEI = "0,POPUP¤" + 453713 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 457790;
                                se0.typeSEI = 0;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                            }
                            // Builds four items. Two carry the labels MOVE and IDLE with gp.var2
                            // and gp.var3, a third names both labels, and the last is a typeSEI 0
                            // item chosen by gp.var5. The playlist item is then suppressed.
                            if (gp.command2 == "Motion Detection")
                            {

                                //Alerte Motion1
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                // For example, gp.var2 = 90 gives "0,MOVE¤90,5¤0,0¤0,0¤¤". The
                                // IDLE item that follows has the same shape with gp.var3.
                                se0._condSEI = "0,MOVE¤" + gp.var2 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                //Alerte Motion0
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,IDLE¤" + gp.var3 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70353;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                // A fixed string naming the same MOVE and IDLE labels that the two
                                // preceding items carry, along with other fixed fields.
                                se0._condSEI = "0,60¤0,MOVE¤0,IDLE¤0,preset=pal¤0,0¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                // Only gp.var5 == 1 selects the first fixed MediaItemID. Any other
                                // value, including 0 and 2, falls to the else branch.
                                if(gp.var5 == 1)
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 452798;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                                else
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 452797;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                                // Cleared after the four items, so a successful Motion Detection
                                // branch ends case 4 without the gp.var1 playlist item. The trace
                                // line below still reports gp.var1.
                                doitNormal = false;
                            }
                            // The two-part wall variants share one shape. Two 70351 items carry
                            // side labels with gp.var2 and gp.var3, a 420801 item carries
                            // gp.command4, and a typeSEI 0 item is chosen by gp.var5, either 1 or
                            // anything else. Only the labels and the two fixed ids differ between
                            // variants.
                            if (gp.command2 == "Wall Landscape 1 2")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                // For example, gp.var2 = 15 gives "0,LEFT¤15,5¤0,0¤0,0¤¤". The
                                // RIGHT item uses gp.var3 in the same position.
                                se0._condSEI = "0,LEFT¤" + gp.var2 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,RIGHT¤" + gp.var3 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 420801;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                // gp.command4 is inserted as text. For example, "abc" gives
                                // "0,abc¤0,2¤0,¤0,¤¤", and a null command4 concatenates as an
                                // empty string, giving "0,¤0,2¤...".
                                se0._condSEI = "0," + gp.command4 + "¤0,2¤0,¤0,¤¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                // A two-way choice between fixed typeSEI 0 items. gp.var5 == 1
                                // takes the first id, and every other value takes the second.
                                if(gp.var5 == 1)
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 434728;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                                else
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 434727;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                            }
                            // Same item sequence as "Wall Landscape 1 2", with LEFT and RIGHT
                            // labels and a different pair of fixed typeSEI 0 ids.
                            if (gp.command2 == "Wall Portrait 1 2")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,LEFT¤" + gp.var2 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,RIGHT¤" + gp.var3 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 420801;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                se0._condSEI = "0," + gp.command4 + "¤0,2¤0,¤0,¤¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                if(gp.var5 == 1)
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 434725;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                                else
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 434724;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                            }
                            
                            // This variant and "Wall Landscape 2 1" use TOP and BOTTOM labels for
                            // gp.var2 and gp.var3 instead of LEFT and RIGHT. Otherwise they follow
                            // the same four-item pattern.
                            if (gp.command2 == "Wall Portrait 2 1")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,TOP¤" + gp.var2 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,BOTTOM¤" + gp.var3 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 420801;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                se0._condSEI = "0," + gp.command4 + "¤0,2¤0,¤0,¤¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                // gp.var5 == 1 picks one fixed id and any other value picks the
                                // other. gp.var5 = 2 gets no separate treatment in the two-part
                                // variants.
                                if(gp.var5 == 1)
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 471514;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                                else
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 471513;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                            }
                            // Same TOP and BOTTOM shape as "Wall Portrait 2 1", but with its own
                            // pair of fixed typeSEI 0 ids.
                            if (gp.command2 == "Wall Landscape 2 1")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,TOP¤" + gp.var2 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,BOTTOM¤" + gp.var3 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 420801;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                se0._condSEI = "0," + gp.command4 + "¤0,2¤0,¤0,¤¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                if(gp.var5 == 1)
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 434741;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                                else
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 434740;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                            }
                            // The three-part wall variants add a third 70351 item, using
                            // LEFT/MIDDLE/RIGHT or TOP/MIDDLE/BOTTOM with gp.var2, gp.var3 and
                            // gp.var4. They then choose among three fixed typeSEI 0 ids: one for
                            // gp.var5 == 1, one for gp.var5 == 2, and one for any other value.
                            // Five items are added in total.
                            if (gp.command2 == "Wall Landscape 1 3")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,LEFT¤" + gp.var2 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,MIDDLE¤" + gp.var3 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);


                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                // gp.var4 fills the third zone. For example, gp.var4 = 22 gives
                                // "0,RIGHT¤22,5¤0,0¤0,0¤¤".
                                se0._condSEI = "0,RIGHT¤" + gp.var4 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 420801;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                se0._condSEI = "0," + gp.command4 + "¤0,2¤0,¤0,¤¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                if(gp.var5 == 1)
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 434731;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                                else
                                {
                                    // Reached only when gp.var5 is not 1. A value of 2 gets its
                                    // own id, and anything else, such as 0 or 3, falls to the
                                    // final else.
                                    if(gp.var5 == 2)
                                    {
                                        se0 = new SEItem();
                                        se0.CompteurSEI = 0;
                                        se0.MediaItemID = 434732;
                                        se0.typeSEI = 0;
                                        se0.order = order++;
                                        se0.SEID = se.CompteurSE;
                                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                        se._seil.Add(se0);

                                    }
                                    else
                                    {
                                        se0 = new SEItem();
                                        se0.CompteurSEI = 0;
                                        se0.MediaItemID = 434730;
                                        se0.typeSEI = 0;
                                        se0.order = order++;
                                        se0.SEID = se.CompteurSE;
                                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                        se._seil.Add(se0);

                                    }
                                }
                            }
                            // Same five-item pattern as "Wall Landscape 1 3", using
                            // TOP/MIDDLE/BOTTOM labels and its own three fixed ids for the gp.var5
                            // choice.
                            if (gp.command2 == "Wall Landscape 3 1")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,TOP¤" + gp.var2 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,MIDDLE¤" + gp.var3 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);


                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,BOTTOM¤" + gp.var4 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 420801;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                se0._condSEI = "0," + gp.command4 + "¤0,2¤0,¤0,¤¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                // This is the three-way gp.var5 choice for "Wall Landscape 3 1":
                                // 1, then 2, then any other value. Each outcome adds exactly one
                                // typeSEI 0 item.
                                if(gp.var5 == 1)
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 477826;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                                else
                                {
                                    if(gp.var5 == 2)
                                    {
                                        se0 = new SEItem();
                                        se0.CompteurSEI = 0;
                                        se0.MediaItemID = 477825;
                                        se0.typeSEI = 0;
                                        se0.order = order++;
                                        se0.SEID = se.CompteurSE;
                                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                        se._seil.Add(se0);

                                    }
                                    else
                                    {
                                        se0 = new SEItem();
                                        se0.CompteurSEI = 0;
                                        se0.MediaItemID = 477823;
                                        se0.typeSEI = 0;
                                        se0.order = order++;
                                        se0.SEID = se.CompteurSE;
                                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                        se._seil.Add(se0);

                                    }
                                }
                            }
                            // Same five-item pattern with LEFT/MIDDLE/RIGHT labels, and its own
                            // three fixed ids for gp.var5 equal to 1, equal to 2, or any other
                            // value.
                            if (gp.command2 == "Wall Portrait 1 3")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,LEFT¤" + gp.var2 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,MIDDLE¤" + gp.var3 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,RIGHT¤" + gp.var4 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 420801;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                se0._condSEI = "0," + gp.command4 + "¤0,2¤0,¤0,¤¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                if(gp.var5 == 1)
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 434735;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                                else
                                {
                                    if(gp.var5 == 2)
                                    {
                                        se0 = new SEItem();
                                        se0.CompteurSEI = 0;
                                        se0.MediaItemID = 434734;
                                        se0.typeSEI = 0;
                                        se0.order = order++;
                                        se0.SEID = se.CompteurSE;
                                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                        se._seil.Add(se0);

                                    }
                                    else
                                    {
                                        se0 = new SEItem();
                                        se0.CompteurSEI = 0;
                                        se0.MediaItemID = 434736;
                                        se0.typeSEI = 0;
                                        se0.order = order++;
                                        se0.SEID = se.CompteurSE;
                                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                        se._seil.Add(se0);

                                    }
                                }
                            }
                            // Same five-item pattern with TOP/MIDDLE/BOTTOM labels, and its own
                            // three ids selected by gp.var5 in the same 1, 2, other sequence.
                            if (gp.command2 == "Wall Portrait 3 1")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,TOP¤" + gp.var2 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,MIDDLE¤" + gp.var3 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "0,BOTTOM¤" + gp.var4 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 420801;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0.SEID = se.CompteurSE;
                                se0._condSEI = "0," + gp.command4 + "¤0,2¤0,¤0,¤¤";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                if(gp.var5 == 1)
                                {
                                    se0 = new SEItem();
                                    se0.CompteurSEI = 0;
                                    se0.MediaItemID = 477802;
                                    se0.typeSEI = 0;
                                    se0.order = order++;
                                    se0.SEID = se.CompteurSE;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                    se._seil.Add(se0);
                                }
                                else
                                {
                                    if(gp.var5 == 2)
                                    {
                                        se0 = new SEItem();
                                        se0.CompteurSEI = 0;
                                        se0.MediaItemID = 477803;
                                        se0.typeSEI = 0;
                                        se0.order = order++;
                                        se0.SEID = se.CompteurSE;
                                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                        se._seil.Add(se0);



                                    }
                                    else
                                    {
                                        se0 = new SEItem();
                                        se0.CompteurSEI = 0;
                                        se0.MediaItemID = 477800;
                                        se0.typeSEI = 0;
                                        se0.order = order++;
                                        se0.SEID = se.CompteurSE;
                                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                        se._seil.Add(se0);

                                    }
                                }
                            }
                            // "HFB5 Tablette" and "HFB Vierge Tablette" produce identical items.
                            // Both build a single item whose _condSEI is a path followed by
                            // gp.var2, gp.var3 and gp.var4, each with ",5".
                            if (gp.command2 == "HFB5 Tablette")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 478881;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                // The doubled backslashes unescape to single backslashes in the
                                // stored path. For example, gp.var2..4 = 1, 2, 3 gives
                                // "NORVANIX\multizones\Design Final HFB 5b.xml¤1,5¤2,5¤3,5¤".
                                se0._condSEI = "NORVANIX\\multizones\\Design Final HFB 5b.xml¤" + gp.var2 + ",5¤" + gp.var3 + ",5¤" + gp.var4 + ",5¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                            }
                            if (gp.command2 == "HFB Vierge Tablette")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 478881;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "NORVANIX\\multizones\\Design Final HFB 5b.xml¤" + gp.var2 + ",5¤" + gp.var3 + ",5¤" + gp.var4 + ",5¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                            } 
                            // Adds one 54999 item. Its fixed _condSEI has the same layout as the
                            // one used in cases 1 and 3 and "Chiffres Magasin", but with a
                            // different first number.
                            if (gp.command2 == "Projet Enceintes Bluetooth")
                            {
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 54999;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                se0._condSEI = "530017,1¤0,0¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                            }
                            // Builds four items. The first is a 449245 item carrying gp.var3. Then
                            // come DocViewer, FOND and INTERACTIVE items on 70351, and last a 703
                            // item. gp.var5 == 1 switches the fixed numbers in the DocViewer,
                            // INTERACTIVE and 703 strings, and any other value uses the second
                            // set.
                            if (gp.command2 == "Borne")
                            {

                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 449245;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                // For example, gp.var3 = 5 gives "0,5¤0,0¤0,0¤0,0¤¤", which is the
                                // same form used for the first item of cases 2 and 5.
                                se0._condSEI = "0," + gp.var3 + "¤0,0¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);

                                
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                // For DocViewer, INTERACTIVE and the 703 item, the gp.var5 == 1
                                // test picks between two fixed numbers. No gp value is written
                                // into these three strings.
                                if(gp.var5==1)
                                {
                                    se0._condSEI = "0,DocViewer¤491130,0¤0,0¤0,0¤¤";
                                }
                                else
                                {
                                    se0._condSEI = "0,DocViewer¤489156,0¤0,0¤0,0¤¤";
                                }
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                                 
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                // FOND is the only Borne item besides the first that takes a gp
                                // value, in this case gp.var2 followed by ",5".
                                se0._condSEI = "0,FOND¤" + gp.var2 + ",5¤0,0¤0,0¤¤";
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                                
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 70351;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                if(gp.var5==1)
                                {
                                    se0._condSEI = "0,INTERACTIVE¤499207,0¤0,0¤0,0¤¤";
                                }
                                else
                                {
                                    se0._condSEI = "0,INTERACTIVE¤496467,0¤0,0¤0,0¤¤";
                                }
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                              
                                se0 = new SEItem();
                                se0.CompteurSEI = 0;
                                se0.MediaItemID = 703;
                                se0.typeSEI = 3;
                                se0.order = order++;
                                if(gp.var5==1)
                                {
                                    se0._condSEI = "0,0¤489822,0¤0,0¤0,0¤¤";
                                }
                                else
                                {
                                    se0._condSEI = "0,0¤489155,0¤0,0¤0,0¤¤";
                                }
                                se0.SEID = se.CompteurSE;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                                se._seil.Add(se0);
                            }

                        }
                        // Reports the flag, the next free order value and gp.var1 before the
                        // playlist decision. For example, after the fade item and a two-item
                        // "Chiffres Magasin" branch, order is 3 here.
                        AjouteDebug("creeSElementSpecial doitNormal="+doitNormal.ToString()+" order="+order+" id="+gp.var1);

                        //case of normal solution
                        if(doitNormal)
                        {
                            // Added only when doitNormal is still true. That covers an empty, null
                            // or unmatched command2 and every branch except Roulette and Motion
                            // Detection. The item takes the next counter value, so with no fade
                            // item and an empty command2 it gets order 0.
                            se0 = new SEItem();
                            se0.CompteurSEI = 0;
                            se0.MediaItemID = gp.var1;
                            se0.typeSEI = 5;
                            se0.order = order++;
                            se0.SEID = se.CompteurSE;
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref se0, v.telrevexUser.Compteur);
                            se._seil.Add(se0);
                        }

                        break;
                    }
                    // Case 6 adds just the gp.var1 playlist item. It uses a fixed order of 1
                    // rather than 0.
                    case 6:
                    {
                        AjouteDebug("creeSElementSpecial case 6, gp.var1=" + gp.var1);
                        var seiPlaylist = new SEItem();
                        seiPlaylist.CompteurSEI = 0;
                        seiPlaylist.MediaItemID = gp.var1;
                        seiPlaylist.typeSEI = 5;
                        seiPlaylist.order = 1;
                        seiPlaylist.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref seiPlaylist, v.telrevexUser.Compteur);
                        se._seil.Add(seiPlaylist);

                        break;
                    }
                    // Case 7 adds two items: an 882 item carrying gp.command2 and gp.var2 at order
                    // 1, followed by the gp.var1 playlist at order 2.
                    case 7:
                    {
                        AjouteDebug("creeSElementSpecial case 6, gp.var1=" + gp.var1);

                        //sound
                        var seiPlaylist = new SEItem();
                        seiPlaylist.CompteurSEI = 0;
                        seiPlaylist.MediaItemID = 882;
                        seiPlaylist.typeSEI = 3;
                        seiPlaylist.order = 1;
                        // gp.command2 goes into the first field and gp.var2 into the second. For
                        // example, "up" and 30 give "0,up¤0,30¤0,0¤0,0¤¤". A null command2
                        // concatenates as an empty string.
                        seiPlaylist._condSEI = "0," + gp.command2 + "¤0," + gp.var2 + "¤0,0¤0,0¤¤";
                        seiPlaylist.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref seiPlaylist, v.telrevexUser.Compteur);
                        se._seil.Add(seiPlaylist);

                        // The variable is reused for the second item. The first instance is
                        // already in se._seil, so reassigning the variable does not affect it.
                        seiPlaylist = new SEItem();
                        seiPlaylist.CompteurSEI = 0;
                        seiPlaylist.MediaItemID = gp.var1;
                        seiPlaylist.typeSEI = 5;
                        seiPlaylist.order = 2;
                        seiPlaylist.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref seiPlaylist, v.telrevexUser.Compteur);
                        se._seil.Add(seiPlaylist);
                        break;
                    }
                    // Case 8 adds a control item resolved by name, only if it is found, at order
                    // 1, and then always adds the gp.var1 playlist item at order 2. When the
                    // lookup fails, the list holds only the order 2 item.
                    case 8:
                    {
                        //bio group
                        int companyRootId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getRootMediaItemIDSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, 3);
                        // The same root and "Principales" lookup used in case 4. A null result
                        // here leaves actionInteractive null and skips the control item.
                        MediaItems miTELREVEX = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL("Principales", companyRootId, 3, false);
                        MediaItems actionInteractive = null;
                        if (miTELREVEX != null)
                        {
                            AjouteDebug("creeSchedule miCom!=null");
                            // "Main Volume Control.xml" is searched starting from the
                            // "Principales" result's compteur, in the same way case 4 searches for
                            // "Android".
                            actionInteractive = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL("Main Volume Control.xml", miTELREVEX.compteur, 3, false);
                        }
                        // Tested separately from the outer lookup, so a failure at either of the
                        // two steps leaves actionInteractive null and only the playlist item is
                        // created.
                        if (actionInteractive != null)
                        {
                            var seiOneAlert = new SEItem();
                            seiOneAlert.CompteurSEI = 0;
                            seiOneAlert.MediaItemID = actionInteractive.compteur;
                            seiOneAlert.typeSEI = 3;
                            seiOneAlert.order = 1;
                            // Built like case 7's first item, with gp.command2 in the first field
                            // and gp.var2 in the second. For example, "vol" and 50 give
                            // "0,vol¤0,50¤0,0¤0,0¤¤".
                            seiOneAlert._condSEI = "0," + gp.command2 + "¤0," + gp.var2 + "¤0,0¤0,0¤¤";
                            seiOneAlert.SEID = se.CompteurSE;
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref seiOneAlert, v.telrevexUser.Compteur);
                            se._seil.Add(seiOneAlert);
                        }

                        // Created whether or not the control item exists. Its order stays 2 in
                        // both cases, so the orders are 1, 2 when found and just 2 otherwise.
                        var seiPlaylist = new SEItem();
                        seiPlaylist.CompteurSEI = 0;
                        AjouteDebug("creeSElementSpecial for bioGroup playlistId=" + gp.var1);
                        seiPlaylist.MediaItemID = gp.var1;
                        seiPlaylist.typeSEI = 5;
                        seiPlaylist.order = 2;
                        seiPlaylist.SEID = se.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref seiPlaylist, v.telrevexUser.Compteur);
                        se._seil.Add(seiPlaylist);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Only e.Message is passed to AjouteDebug. The stack trace and exception type are
                // dropped, the exception is not rethrown, and the caller receives no sign that the
                // item list may be incomplete.
                AjouteDebug("creeSElementSpecial Exception error:" + e.Message);
            }
        }
    }
}
