/*
 * Holds one question with up to ten answer texts, the per-event records collected for it, and
 * their aggregated counts, then turns those counts into whole-number percentages and text output.
 * A caller fills stats and total, calls traiteStats to derive the percentages in total.statN, and
 * then either calls exporte for a readable report, or calls prepareExporte once and exporte1 per
 * date to build a semicolon-separated table. The percentage fields are the state these methods
 * share: traiteStats writes them, and the export methods only read them. While the report is
 * built, bonneQuestion and chercheAnswers pick out and group the free-text replies attached to
 * each answer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

using System.Web;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;




namespace QuaviZo.sources
{
    /// <summary>
    /// One recorded event for a question. In the code shown, valN is only tested for zero versus
    /// non-zero, to tell which answers the event counts toward; answer holds a free-text reply that
    /// chercheAnswers groups; and original is the raw line printed by exporte in mode 1.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TELREVEXStats
    {
        public DateTime dt;
        public int val1;
        public int val2;
        public int val3;
        public int val4;
        public int val5;
        public int val6;
        public int val7;
        public int val8;
        public int val9;
        public int val10;
        public string original = "";
        public int deviceID = 0;
        public string answer = "";
    }

    /// <summary>
    /// Aggregated figures for one question. val2 to val10 are counts per answer, total is the event
    /// count used as the divisor, and stat1 to stat10 are integer percentages that traiteStats
    /// writes and that exporte, exporte1 and the caller's pi read.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TELREVEXStatsTotal
    {
        public int val1;
        public int val2;
        public int val3;
        public int val4;
        public int val5;
        public int val6;
        public int val7;
        public int val8;
        public int val9;
        public int val10;
        /// <summary>
        /// Each traiteStats call that gets past the answer checks resets these; afterwards only
        /// stat1 up to stat(snumber) can be non-zero.
        /// </summary>
        public int stat1;
        public int stat2;
        public int stat3;
        public int stat4;
        public int stat5;
        public int stat6;
        public int stat7;
        public int stat8;
        public int stat9;
        public int stat10;
        /// <summary>
        /// Event count; when it is 0, traiteStats leaves every stat at 0 and the exports print 0
        /// events.
        /// </summary>
        public int total;
        
    }

    /// <summary>
    /// XmlSerializer writes the public fields without XmlIgnore as child elements of a TVIssue
    /// root. stats, total and the traduc fields are not written, so a deserialized question starts
    /// with stats and total null.
    /// </summary>
    [XmlRoot("TVIssue")]
    [Obfuscation(Exclude = true)]
    public class TVIssue
    {
        /// <summary>
        /// id and name appear only in the header line of exporte and prepareExporte.
        /// </summary>
        public int id = 0;
        /// <summary>
        /// 0 selects the fixed scale labels in all three export methods. 1 makes traiteStats
        /// recount snumber. Any non-zero type labels rows with the answer texts.
        /// </summary>
        public int type = 0;
        /// <summary>
        /// Number of choices. It chooses the switch case in traiteStats and in the type 0
        /// formatting. Outside 2 to 10 no percentages are computed, and for type 0 only 2 to 5 are
        /// printed.
        /// </summary>
        public int snumber = 2;
        public int flagAnswer = 0;
        public string name = "";
        /// <summary>
        /// An empty string marks an unused answer. Every check compares with "", so a null answer
        /// counts as filled.
        /// </summary>
        public string answer1 = "";
        public string answer2 = "";
        public string answer3 = "";
        public string answer4 = "";
        public string answer5 = "";
        public string answer6 = "";
        public string answer7 = "";
        public string answer8 = "";
        public string answer9 = "";
        public string answer10 = "";
        [XmlIgnore] public string traduc5 = "";
        [XmlIgnore] public string traduc6 = "";

        /// <summary>
        /// Filled by the caller. A null list is accepted by chercheAnswers and by exporte in mode
        /// 1, which then add nothing.
        /// </summary>
        [XmlIgnore] public List<TELREVEXStats> stats = null;   // data of stats
        /// <summary>
        /// Null is accepted by every method: percentages then print as empty strings and the event
        /// count as "No event", "No Event" or 0.
        /// </summary>
        [XmlIgnore] public TELREVEXStatsTotal total = null;   // total of stats

        /// <summary>
        /// For type 1, snumber is recomputed as the count of answers filled after the first two (2
        /// to 10). It is left unchanged when answer1 or answer2 is empty. Percentages are then
        /// derived from total.
        /// </summary>
        public void traiteStats()
        {
            // Only type 1 recounts snumber. Every other type keeps the stored value, which
            // defaults to 2.
            if (type == 1)
            {
                // This return also skips the reset below, so for type 1 with answer1 or answer2
                // empty, the stat fields keep whatever they held before.
                if (answer1 == "") return;
                if (answer2 == "") return;
                // Counts filled answers rather than finding the last one: answer3 empty and
                // answer4 filled still gives snumber 3.
                snumber = 2;
                if (answer3 != "") snumber++;
                if (answer4 != "") snumber++;
                if (answer5 != "") snumber++;
                if (answer6 != "") snumber++;
                if (answer7 != "") snumber++;
                if (answer8 != "") snumber++;
                if (answer9 != "") snumber++;
                if (answer10 != "") snumber++;
            }

            // With no total there is nothing to derive, and snumber may already have been updated.
            if (total == null) return;
            // The reset keeps stats above snumber at 0 and gives all zeros when snumber has no
            // case below.
            total.stat1 = 0;
            total.stat2 = 0;
            total.stat3 = 0;
            total.stat4 = 0;
            total.stat5 = 0;
            total.stat6 = 0;
            total.stat7 = 0;
            total.stat8 = 0;
            total.stat9 = 0;
            total.stat10 = 0;
            // With no events every percentage stays 0, which also avoids dividing by zero below.
            if (total.total == 0) return;
            // Worked case with snumber 4, val2=2, val3=1, val4=0 and total=7: stat2=(int)28.57=28,
            // stat3=(int)14.28=14, stat4=0, stat1=100-28-14-0=58.
            switch (snumber)
            {
                case 2:
                    if (total != null && total.total != 0)
                    {
                        // Each stat from 2 up is truncated toward zero, and stat1 takes whatever
                        // remains so the shown percentages add up to 100. For example with val2=1,
                        // val3=1 and total=3, stat2=33, stat3=33 and stat1=34. Because of this,
                        // val1 itself is never read.
                        double tot = total.val2 * 100.0 / total.total;
                        total.stat2 = (int)tot;
                        total.stat1 = 100 - total.stat2;
                    }
                    break;
                case 3:
                    if (total != null && total.total != 0)
                    {
                        // Multiplying by 100.0 makes the division floating point, so 1 of 3 gives
                        // 33.33 before truncation to 33 rather than going through integer
                        // arithmetic.
                        double tot = total.val2 * 100.0 / total.total;
                        total.stat2 = (int)tot;
                        tot = total.val3 * 100.0 / total.total;
                        total.stat3 = (int)tot;
                        total.stat1 = 100 - total.stat2 - total.stat3;
                    }
                    break;
                case 4:
                    if (total != null && total.total != 0)
                    {
                        double tot = total.val2 * 100.0 / total.total;
                        total.stat2 = (int)tot;
                        tot = total.val3 * 100.0 / total.total;
                        total.stat3 = (int)tot;
                        tot = total.val4 * 100.0 / total.total;
                        total.stat4 = (int)tot;
                        total.stat1 = 100 - total.stat2 - total.stat3 - total.stat4;
                    }
                    break;
                case 5:
                    if (total != null && total.total != 0)
                    {
                        double tot = total.val2 * 100.0 / total.total;
                        total.stat2 = (int)tot;
                        tot = total.val3 * 100.0 / total.total;
                        total.stat3 = (int)tot;
                        tot = total.val4 * 100.0 / total.total;
                        total.stat4 = (int)tot;
                        tot = total.val5 * 100.0 / total.total;
                        total.stat5 = (int)tot;
                        total.stat1 = 100 - total.stat2 - total.stat3 - total.stat4 - total.stat5;
                    }
                    break;
                case 6:
                    if (total != null && total.total != 0)
                    {
                        double tot = total.val2 * 100.0 / total.total;
                        total.stat2 = (int)tot;
                        tot = total.val3 * 100.0 / total.total;
                        total.stat3 = (int)tot;
                        tot = total.val4 * 100.0 / total.total;
                        total.stat4 = (int)tot;
                        tot = total.val5 * 100.0 / total.total;
                        total.stat5 = (int)tot;
                        tot = total.val6 * 100.0 / total.total;
                        total.stat6 = (int)tot;
                        total.stat1 = 100 - total.stat2 - total.stat3 - total.stat4 - total.stat5 - total.stat6;
                    }
                    break;
                case 7:
                    if (total != null && total.total != 0)
                    {
                        double tot = total.val2 * 100.0 / total.total;
                        total.stat2 = (int)tot;
                        tot = total.val3 * 100.0 / total.total;
                        total.stat3 = (int)tot;
                        tot = total.val4 * 100.0 / total.total;
                        total.stat4 = (int)tot;
                        tot = total.val5 * 100.0 / total.total;
                        total.stat5 = (int)tot;
                        tot = total.val6 * 100.0 / total.total;
                        total.stat6 = (int)tot;
                        tot = total.val7 * 100.0 / total.total;
                        total.stat7 = (int)tot;
                        total.stat1 = 100 - total.stat2 - total.stat3 - total.stat4 - total.stat5 - total.stat6 - total.stat7;
                    }
                    break;
                case 8:
                    if (total != null && total.total != 0)
                    {
                        double tot = total.val2 * 100.0 / total.total;
                        total.stat2 = (int)tot;
                        tot = total.val3 * 100.0 / total.total;
                        total.stat3 = (int)tot;
                        tot = total.val4 * 100.0 / total.total;
                        total.stat4 = (int)tot;
                        tot = total.val5 * 100.0 / total.total;
                        total.stat5 = (int)tot;
                        tot = total.val6 * 100.0 / total.total;
                        total.stat6 = (int)tot;
                        tot = total.val7 * 100.0 / total.total;
                        total.stat7 = (int)tot;
                        tot = total.val8 * 100.0 / total.total;
                        total.stat8 = (int)tot;
                        total.stat1 = 100 - total.stat2 - total.stat3 - total.stat4 - total.stat5 - total.stat6 - total.stat7 - total.stat8;
                    }
                    break;
                case 9:
                    if (total != null && total.total != 0)
                    {
                        double tot = total.val2 * 100.0 / total.total;
                        total.stat2 = (int)tot;
                        tot = total.val3 * 100.0 / total.total;
                        total.stat3 = (int)tot;
                        tot = total.val4 * 100.0 / total.total;
                        total.stat4 = (int)tot;
                        tot = total.val5 * 100.0 / total.total;
                        total.stat5 = (int)tot;
                        tot = total.val6 * 100.0 / total.total;
                        total.stat6 = (int)tot;
                        tot = total.val7 * 100.0 / total.total;
                        total.stat7 = (int)tot;
                        tot = total.val8 * 100.0 / total.total;
                        total.stat8 = (int)tot;
                        tot = total.val9 * 100.0 / total.total;
                        total.stat9 = (int)tot;
                        total.stat1 = 100 - total.stat2 - total.stat3 - total.stat4 - total.stat5 - total.stat6 - total.stat7 - total.stat8 - total.stat9;
                    }
                    break;
                // Every case follows the same pattern with one more answer. Here all of val2 to
                // val10 are read, and stat1 is 100 minus the nine truncated values.
                case 10:
                    if (total != null && total.total != 0)
                    {
                        double tot = total.val2 * 100.0 / total.total;
                        total.stat2 = (int)tot;
                        tot = total.val3 * 100.0 / total.total;
                        total.stat3 = (int)tot;
                        tot = total.val4 * 100.0 / total.total;
                        total.stat4 = (int)tot;
                        tot = total.val5 * 100.0 / total.total;
                        total.stat5 = (int)tot;
                        tot = total.val6 * 100.0 / total.total;
                        total.stat6 = (int)tot;
                        tot = total.val7 * 100.0 / total.total;
                        total.stat7 = (int)tot;
                        tot = total.val8 * 100.0 / total.total;
                        total.stat8 = (int)tot;
                        tot = total.val9 * 100.0 / total.total;
                        total.stat9 = (int)tot;
                        tot = total.val10 * 100.0 / total.total;
                        total.stat10 = (int)tot;
                        total.stat1 = 100 - total.stat2 - total.stat3 - total.stat4 - total.stat5 - total.stat6 - total.stat7 - total.stat8 - total.stat9 - total.stat10;
                    }
                    break;
            }


        }

        /// <summary>
        /// Left-pads a percentage to three characters so columns line up: 5 gives "  5", 42 gives "
        /// 42", 100 gives "100". Values outside 0 to 100 are not padded to that width.
        /// </summary>
        public string mf(int total)
        {
            string st = "";
            // 100 is checked first because it is the only three-character value in the expected
            // range. Any other value of 10 or more gets one leading space.
            if (total == 100) st = "100"; else
            {
                // Negative values take this branch too, so -3 gives "  -3".
                if (total < 10) st = "  " + total.ToString();
                else st = " " + total.ToString();
            }
            return st;
        }

        /// <summary>
        /// Tells whether record s counts toward answer number q (1 to 10), meaning its matching
        /// valN is non-zero. Any other q gives false.
        /// </summary>
        public bool bonneQuestion(int q, TELREVEXStats s)
        {
            // A record with several non-zero valN matches several question numbers, so its reply
            // text is listed under each of those answers by chercheAnswers.
            switch (q)
            {
                case 1:
                    if (s.val1 != 0) return true;
                    break;
                case 2:
                    if (s.val2 != 0) return true;
                    break;
                case 3:
                    if (s.val3 != 0) return true;
                    break;
                case 4:
                    if (s.val4 != 0) return true;
                    break;
                case 5:
                    if (s.val5 != 0) return true;
                    break;
                case 6:
                    if (s.val6 != 0) return true;
                    break;
                case 7:
                    if (s.val7 != 0) return true;
                    break;
                case 8:
                    if (s.val8 != 0) return true;
                    break;
                case 9:
                    if (s.val9 != 0) return true;
                    break;
                case 10:
                    if (s.val10 != 0) return true;
                    break;
            }
            // A q outside 1 to 10 matches no case and ends here.
            return false;
        }

        /// <summary>
        /// Appends the free-text answers given for answer number question, grouped with a count of
        /// repeats and sorted by statAnswer's own ordering. If no record has text for that answer,
        /// res is returned unchanged.
        /// </summary>
        public string chercheAnswers(string res, int question)
        {
            // res is only extended, and the caller must keep the returned string, as exporte does
            // with res = chercheAnswers(res, N).
            string st = res;
            if (this.stats != null && this.stats.Count > 0)
            {
                int i, j;
                // This first pass only checks that at least one matching reply exists, so the
                // "answers:" heading is never written for an answer without replies.
                bool trouve = false;
                for (i = 0; i < this.stats.Count; i++)
                {
                    if (bonneQuestion(question, this.stats[i]) && this.stats[i].answer != "")
                    {
                        trouve = true;
                        break;
                    }
                }
                if (trouve)
                {
                    List<statAnswer> list = new List<statAnswer>();
                    for (i = 0; i < this.stats.Count; i++)
                    {
                        if (bonneQuestion(question, this.stats[i]) && this.stats[i].answer != "")
                        {
                            // Linear search for an existing identical text; when the loop runs off
                            // the end, j equals list.Count and a new entry is created.
                            for (j = 0; j < list.Count; j++)
                            {
                                // String == is an exact ordinal comparison, so "Yes" and "yes" are
                                // counted as two separate entries.
                                if (this.stats[i].answer == list[j].ans)
                                {
                                    list[j].fois++;
                                    break;
                                }
                            }
                            if (j >= list.Count)
                            {
                                statAnswer sta = new statAnswer();
                                sta.ans = this.stats[i].answer;
                                sta.fois = 1;
                                list.Add(sta);
                            }
                        }
                    }
                    // Sorting uses the comparison defined by statAnswer itself. The order is not
                    // decided in this method.
                    list.Sort();
                    st += "\t\tanswers:\r\n";
                    for (i = 0; i < list.Count; i++)
                    {
                        // For replies "ok", "late" and "ok", the grouped lines are "ok (2 times)"
                        // and "late", each indented by two tabs, in sorted order.
                        if (list[i].fois > 1) st += "\t\t" + list[i].ans + " (" + list[i].fois.ToString() + " times)\r\n";
                        else st += "\t\t" + list[i].ans + "\r\n";
                    }
                }
            }
            return st;
        }

        /// <summary>
        /// Builds a readable report for the question. Type 0 uses fixed scale labels for 2 to 5
        /// choices only, so any other snumber prints no percentage lines. Other types list every
        /// non-empty answer with its free-text replies. esm selects French (0) or English wording
        /// for the event count, and mode 1 adds the raw original lines.
        /// </summary>
        public string exporte(int mode, int esm)
        {
            // These stay empty when total is null, so each percentage line then starts directly
            // with "%".
            string tot1 = "";
            string tot2 = "";
            string tot3 = "";
            string tot4 = "";
            string tot5 = "";
            string tot6 = "";
            string tot7 = "";
            string tot8 = "";
            string tot9 = "";
            string tot10 = "";

            // The stat fields are read as stored, so traiteStats must run first. Otherwise they
            // hold their previous or default values.
            if (total != null)
            {
                tot1 = mf(total.stat1);
                tot2 = mf(total.stat2);
                tot3 = mf(total.stat3);
                tot4 = mf(total.stat4);
                tot5 = mf(total.stat5);
                tot6 = mf(total.stat6);
                tot7 = mf(total.stat7);
                tot8 = mf(total.stat8);
                tot9 = mf(total.stat9);
                tot10 = mf(total.stat10);
            }


            string res = "Question " + id.ToString() + ": " + name + "\r\n";
            // For type 0, stat1 always goes with the first, most positive label, down to the last
            // stat and the most negative label.
            if (type == 0)
            {
                switch (snumber)
                {
                    case 2:
                        res += tot1 + "% \tgood/yes\r\n";
                        res += tot2 + "% \tbad/no\r\n";
                        break;
                    case 3:
                        res += tot1 + "% \tgood\r\n";
                        res += tot2 + "% \tmedium\r\n";
                        res += tot3 + "% \tbad\r\n";
                        break;
                    case 4:
                        res += tot1 + "% \tvery good\r\n";
                        res += tot2 + "% \tgood\r\n";
                        res += tot3 + "% \tbad\r\n";
                        res += tot4 + "% \tvery bad\r\n";
                        break;
                    case 5:
                        res += tot1 + "% \tvery good\r\n";
                        res += tot2 + "% \tgood\r\n";
                        res += tot3 + "% \tmedium\r\n";
                        res += tot4 + "% \tbad\r\n";
                        res += tot5 + "% \tvery bad\r\n";
                        break;
                }
            }
            else
            {
                // Each answer's percentage line is followed at once by its grouped replies. An
                // empty answerN skips both, but totN stays tied to answer number N rather than to
                // its position in the list.
                if (answer1 != "")
                {
                    res += tot1 + "% \t" + answer1 + "\r\n";
                    res = chercheAnswers(res, 1);
                }
                if (answer2 != "")
                {
                    res += tot2 + "% \t" + answer2 + "\r\n";
                    res = chercheAnswers(res, 2);
                }
                if (answer3 != "")
                {
                    res += tot3 + "% \t" + answer3 + "\r\n";
                    res = chercheAnswers(res, 3);
                }
                if (answer4 != "")
                {
                    res += tot4 + "% \t" + answer4 + "\r\n";
                    res = chercheAnswers(res, 4);
                }
                if (answer5 != "")
                {
                    res += tot5 + "% \t" + answer5 + "\r\n";
                    res = chercheAnswers(res, 5);
                }
                if (answer6 != "")
                {
                    res += tot6 + "% \t" + answer6 + "\r\n";
                    res = chercheAnswers(res, 6);
                }
                if (answer7 != "")
                {
                    res += tot7 + "% \t" + answer7 + "\r\n";
                    res = chercheAnswers(res, 7);
                }
                if (answer8 != "")
                {
                    res += tot8 + "% \t" + answer8 + "\r\n";
                    res = chercheAnswers(res, 8);
                }
                if (answer9 != "")
                {
                    res += tot9 + "% \t" + answer9 + "\r\n";
                    res = chercheAnswers(res, 9);
                }
                if (answer10 != "")
                {
                    res += tot10 + "% \t" + answer10 + "\r\n";
                    res = chercheAnswers(res, 10);
                }
            }
            // Only the event-count line depends on esm. All other labels are in English.
            if (esm == 0)
            {
                if (total != null) res += "Nbre d'événements=" + total.total.ToString() + "\r\n";
                else res += "No event\r\n";
            }
            else
            {
                if (total != null) res += "Events number=" + total.total.ToString() + "\r\n";
                else res += "No Event\r\n";
            }
            // Any other mode, or an empty stats list, leaves out the raw data block, including its
            // blank line and "Datas" heading.
            if (mode == 1 && stats!=null && stats.Count > 0)
            {
                res += "\r\n";
                res += "Datas\r\n";
                for (int i = 0; i < stats.Count; i++)
                {
                    res += stats[i].original + "\r\n";
                }
            }

            return res;
        }

        /// <summary>
        /// Header block for the semicolon export and must match the columns exporte1 writes per
        /// date. Type 0 columns follow snumber, and other types get one R column for each non-empty
        /// answer.
        /// </summary>
        public string prepareExporte()
        {
            // Same header line that exporte writes, followed by the legend and the column names
            // for the table.
            string res = "Question " + id.ToString() + ": " + name + "\r\n";
            if (type == 0)
            {
                // Type 0 has no legend. The column names come from the same snumber cases that
                // exporte1 uses for its cells.
                res += "date;events number";
                switch (snumber)
                {
                    case 2:
                        res += ";good/yes";
                        res += ";bad/no\r\n";
                        break;
                    case 3:
                        res += ";good";
                        res += ";medium";
                        res += ";tbad\r\n";
                        break;
                    case 4:
                        res += ";very good";
                        res += ";good";
                        res += ";bad";
                        res += ";very bad\r\n";
                        break;
                    case 5:
                        res += ";very good";
                        res += ";good";
                        res += ";medium";
                        res += ";bad";
                        res += ";very bad\r\n";
                        break;
                }
            }
            else
            {
                // Legend lines map each short column name to its full answer text. They come
                // before the column header line.
                if (answer1 != "") res += "R1:" + answer1 + "\r\n";
                if (answer2 != "") res += "R2:" + answer2 + "\r\n";
                if (answer3 != "") res += "R3:" + answer3 + "\r\n";
                if (answer4 != "") res += "R4:" + answer4 + "\r\n";
                if (answer5 != "") res += "R5:" + answer5 + "\r\n";
                if (answer6 != "") res += "R6:" + answer6 + "\r\n";
                if (answer7 != "") res += "R7:" + answer7 + "\r\n";
                if (answer8 != "") res += "R8:" + answer8 + "\r\n";
                if (answer9 != "") res += "R9:" + answer9 + "\r\n";
                if (answer10 != "") res += "R10:" + answer10 + "\r\n";

                // Columns are date, event count, then one R column per non-empty answer in order 1
                // to 10. This is the same set of answerN tests exporte1 uses, so each row has as
                // many cells as the header.
                res += "date;events number";
                if (answer1 != "") res += ";R1";
                if (answer2 != "") res += ";R2";
                if (answer3 != "") res += ";R3";
                if (answer4 != "") res += ";R4";
                if (answer5 != "") res += ";R5";
                if (answer6 != "") res += ";R6";
                if (answer7 != "") res += ";R7";
                if (answer8 != "") res += ";R8";
                if (answer9 != "") res += ";R9";
                if (answer10 != "") res += ";R10";
                res += "\r\n";
            }
            return res;
        }

        /// <summary>
        /// Writes one semicolon row for dt and fills pi with the same figures. Column order must
        /// stay in line with prepareExporte. When total is null the event count is 0, the
        /// percentages are empty strings, and pi keeps its previous totals.
        /// </summary>
        public string exporte1(DateTime dt, ref printIssue pi)
        {
            string tot1 = "";
            string tot2 = "";
            string tot3 = "";
            string tot4 = "";
            string tot5 = "";
            string tot6 = "";
            string tot7 = "";
            string tot8 = "";
            string tot9 = "";
            string tot10 = "";

            if (total != null)
            {
                tot1 = mf(total.stat1);
                tot2 = mf(total.stat2);
                tot3 = mf(total.stat3);
                tot4 = mf(total.stat4);
                tot5 = mf(total.stat5);
                tot6 = mf(total.stat6);
                tot7 = mf(total.stat7);
                tot8 = mf(total.stat8);
                tot9 = mf(total.stat9);
                tot10 = mf(total.stat10);
            }


            // The date is written into pi even when total is null, and only the totals are skipped
            // then.
            pi.dt = dt;
            // display date must be in french
            CultureInfo ci = new CultureInfo("fr-FR");
            // The fr-FR culture with "dd/MM/yyyy" gives a two-digit day, a two-digit month and a
            // four-digit year separated by slashes.
            string res = dt.ToString("dd/MM/yyyy", ci);
            if (total != null)
            {
                pi.nbreEvent = total.total;
                // Percentages are written already padded by mf, so cells can start with spaces.
                res = res + ";" + total.total.ToString();

                pi.total1 = total.stat1;
                pi.total2 = total.stat2;
                pi.total3 = total.stat3;
                pi.total4 = total.stat4;
                pi.total5 = total.stat5;
                pi.total6 = total.stat6;
                pi.total7 = total.stat7;
                pi.total8 = total.stat8;
                pi.total9 = total.stat9;
                pi.total10 = total.stat10;
            }
            else
                res = res + ";0";
            // Worked type 0 row with snumber 3, total 3 and stats 34, 33 and 33: the date, then
            // ";3; 34%; 33%; 33%" and a CRLF.
            if (type == 0)
            {
                switch (snumber)
                {
                    case 2:
                        res = res + ";" + tot1 + "%";
                        res = res + ";" + tot2 + "%";
                        break;
                    case 3:
                        res = res + ";" + tot1 + "%";
                        res = res + ";" + tot2 + "%";
                        res = res + ";" + tot3 + "%";
                        break;
                    case 4:
                        res = res + ";" + tot1 + "%";
                        res = res + ";" + tot2 + "%";
                        res = res + ";" + tot3 + "%";
                        res = res + ";" + tot4 + "%";
                        break;
                    case 5:
                        res = res + ";" + tot1 + "%";
                        res = res + ";" + tot2 + "%";
                        res = res + ";" + tot3 + "%";
                        res = res + ";" + tot4 + "%";
                        res = res + ";" + tot5 + "%";
                        break;
                }
            }
            else
            {
                // With total null, every cell written here is just "%", because totN is empty, so
                // the row still has one cell per header column.
                if (answer1 != "") res = res + ";" + tot1 + "%";
                if (answer2 != "") res = res + ";" + tot2 + "%";
                if (answer3 != "") res = res + ";" + tot3 + "%";
                if (answer4 != "") res = res + ";" + tot4 + "%";
                if (answer5 != "") res = res + ";" + tot5 + "%";
                if (answer6 != "") res = res + ";" + tot6 + "%";
                if (answer7 != "") res = res + ";" + tot7 + "%";
                if (answer8 != "") res = res + ";" + tot8 + "%";
                if (answer9 != "") res = res + ";" + tot9 + "%";
                if (answer10 != "") res = res + ";" + tot10 + "%";
            }
            res += "\r\n";
            return res;
        }

        /// <summary>
        /// Copies the definition fields only. stats, total, flagAnswer and the traduc fields are
        /// not carried over, so the copy starts with no statistics.
        /// </summary>
        public TVIssue copie()
        {
            // The new instance starts from the field initializers: flagAnswer 0, stats and total
            // null, and the traduc fields empty.
            TVIssue ti = new TVIssue();
            ti.id = id;
            ti.type = type;
            ti.snumber = snumber;
            ti.name = name;
            ti.answer1 = answer1;
            ti.answer2 = answer2;
            ti.answer3 = answer3;
            ti.answer4 = answer4;
            ti.answer5 = answer5;
            ti.answer6 = answer6;
            ti.answer7 = answer7;
            ti.answer8 = answer8;
            ti.answer9 = answer9;
            ti.answer10 = answer10;
            return ti;
        }
    }

    
}
