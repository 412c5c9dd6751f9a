/*
 * Loads a text description of a broadcast into a Design holding a list of PageTVT pages. The input
 * is a run of commands, each a '$', a four-character tag, a comma and a value that runs to the end
 * of its line; a block starts with a tag whose value is the length of the text that follows it.
 * chargeEmission reads the whole file and parses the EMIS header block. It then calls chargePage
 * once per declared page, and each page calls chargeObjet for its declared objects. All of these
 * advance one shared cursor passed by reference.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


namespace QuaviZo.sources
{
	/// <summary>
	/// Holds an sid string and a list of channel strings, both initialised empty so a new instance
	/// never exposes null.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public class XMLTVChannel
	{
		public string sid="";
		public List<string> channels = new List<string>();
	}


	/// <summary>
	/// One page of a Design, filled by chargePage from the tagged lines of a PAGE block; a field
	/// whose tag is absent keeps its default, 0 for numbers and null for strings.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public class PageTVT
	{
		/// <summary>
		/// Fixed length of the typeObjet array.
		/// </summary>
		private const int MAX_OBJET = 50;
		public int visible=0;
		public int myTemps=0, myTempsf=0;
		public string effetAppName, effetAppParam;
		public int effetAppSpeed=0;
		public int tempsDepasse=0;
		public int pointStat=0;
		public int condJ=0;
		public int dateDebut=0, dateFin=0;
		public int heurejDebut=0, heurejFin=0;
		public int nbreObjet=0;
		public int nbreObjet1=0;
		public int dureePage=0;
		public int RColor=0;
		public int GColor=0;
		public int BColor=0;
		public string dateDebutS;
		public string dateFinS;
		public int modeDemarrage=0;
		public int tempsDemarrage=0;
		public int echelle=0;
		public int rendu=0;
		public int nouveauModeJP=0;
		public int etatJP=0;
		public int paramJP=0;
		public string nomPage;
		public int keyFramerTime=0;
		public int []typeObjet=new int[MAX_OBJET];
		/// <summary>
		/// Ten slots filled in order by the tags VAR2 to VA11; a slot whose tag is missing stays
		/// null.
		/// </summary>
		public string []JouePage=new string[10];
		public int []curJP=new int[10];
	};


	/// <summary>
	/// Whole broadcast as read by chargeEmission: header values from the EMIS block plus the pages
	/// in lp.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public class Design
	{
		public string Version;
		/// <summary>
		/// Number of PAGE blocks chargeEmission tries to read after the header, taken from the NPAG
		/// tag.
		/// </summary>
		public int nbrePage=0;
		public int dateDebut=0, dateFin=0;
		public int heurejDebut=0, heurejFin=0;
		public int Duree=0;
		public string Alias;
		public int condJ=0;
		public int condJP=0;
		public int SENATFL=0;
		public int SENATRecup=0;
		public int SENATConv=0;
		public int SENATTitre=0;
		public int SENATType=0;
		public string SENATLigne1, SENATLigne2;
		public int SENATOrdre=0;
		public string dateDebutS, dateFinS;
		public int frontDeskAccess=0;
		public string frontDeskTitle;
		public int resx=0, resy=0;
		public int numBDD=0;
		public string myName;
		/// <summary>
		/// Pages in file order; chargePage appends one entry for each PAGE block it recognises.
		/// </summary>
		public List<PageTVT> lp=new List<PageTVT>();
	};

	
	/// <summary>
	/// Parser helpers that share one cursor: each reader takes the source string and a position by
	/// reference and leaves the position just past what it consumed.
	/// </summary>
	public static class TVToolsCode
	{



		//*******************************************************************
		//*
		//*  getID : Retourne la valeur numérique d'un identifiant
		//*
		//*******************************************************************

		static private long getID(string ID)
		{	
			// Packs the first four characters big-endian into one number, so a tag can be compared
			// as a single long; for example "ABCD" gives 0x41<<24 | 0x42<<16 | 0x43<<8 | 0x44 =
			// 0x41424344. The string needs at least four characters.
			long value;
			value = (((long) (ID[0]))<<24);
			value |= (((long) (ID[1]))<<16);
			value |= (((long) (ID[2]))<<8);
			value |= ((long) (ID[3]));
			return value;		
		}

		//*******************************************************************
		//*
		//*  testeCommande : Retourne le nom de la commande suivante
		//*
		//*******************************************************************

		static private string testeCommande(ref string res, ref int pos1, int len)
		{	
			// Scans a local copy of the position, so the caller's cursor does not move even though
			// it is passed by reference; returns the four characters after the next '$', or an
			// empty string when the scan stops on some other character.
			int pos=pos1;
			string c="";
			
			while (res[pos] != '$'&&(pos<len))
			{
				pos++;
			}
			if (res[pos] == '$')
			{
				pos++;
				c = res.Substring(pos, 4);
			}
			return c;
		}
		
		//*******************************************************************
		//*
		//*  prendCommande : Lit l'identifiant de la commande courante
		//*
		//*******************************************************************

		static private long prendCommande(ref string res, ref int pos, int len)
		{
			// Moves the cursor to the next '$' and, when the fifth character after it is a comma,
			// decodes the four characters in between in the same layout as getID and steps past
			// the comma; "$PAGE,12" leaves the cursor on '1'. Otherwise it returns 0, which equals
			// none of the tags used here, and the cursor stays just after the '$'.
			long ret = 0;
			
			while (res[pos] != '$'&&(pos<len))
			{
				pos++;
			}
			if (res[pos] == '$')
			{
				pos++;
				if (res[pos + 4] == ',')
				{
					ret = ((long)(res[pos]) << 24);
					ret |= ((long)(res[pos + 1]) << 16);
					ret |= ((long)(res[pos + 2]) << 8);
					ret |= ((long)(res[pos + 3]));
					pos += 5;
				}
			}
			return ret;
		}
		
		//*******************************************************************
		//*
		//*  prendVal : Lit une valeur decimale 
		//*
		//*******************************************************************

		static private int prendVal(ref string res, ref int pos, int len)
		{

			// Reads the rest of the current line as a decimal integer: the line ends at LF, a
			// trailing CR is dropped and the cursor ends just past the LF. For "120\r\n" the size
			// is 4, dropping the CR leaves 3, and the result is 120.
			int ret = 0;
			int pos1 = pos;

			// Any failure, such as non-numeric text or a value beyond int range, is swallowed and
			// gives 0; an empty line also gives 0.
			try
			{
				while ((pos < len) && res[pos] != 0x0A)
				{
					pos++;
				}

				int size = pos - pos1;
				if (size > 0)
				{
					if (res[pos - 1] == 0x0d)
						size--;
				}
				pos++;
				if (size > 0)
				{
					ret = int.Parse(res.Substring(pos1, size));
				}
			}
			catch
			{
			}
			return ret;
		}

		//*******************************************************************
		//*
		//*  prendTexte : Lit une valeur Texte 
		//*
		//*******************************************************************

		static private string prendTexte(ref string res, ref int pos, int len)
		{
			// Same line rule as prendVal but returns the raw text, or an empty string for an empty
			// line; unlike prendVal it lets exceptions reach the caller.
			string ret = "";
			int pos1 = pos;

			while ((pos < len) && res[pos] != 0x0A)
			{
				pos++;
			}

			int size = pos - pos1;
			if (size > 0)
			{
				if (res[pos - 1] == 0x0d)
					size--;
			}
			pos++;
			if (size > 0)
			{
				ret = res.Substring(pos1, size);
			}
			return ret;
		}

		/// <summary>
		/// Discards the rest of the current line including its LF; callers use it for tags they do
		/// not handle.
		/// </summary>
		static private void sauteCommande(ref string res, ref int pos, int len)
		{
			while ((pos < len) && res[pos] != 0x0A)
			{
				pos++;
			}
			pos++;
		}

		static int prendTemps1(string chaine)
		{
			return 0;
		}

		//*****************************************************
		//*
		//*  chargeObjet
		//*
		//*****************************************************

		// Charge un objet
		public static void chargeObjet(ref string res, ref int pos, int lenT)
		{

			// An object block is stepped over as a whole: its length fixes the end position, and
			// the cursor is set there whatever the block holds. When the first tag is not OBJT,
			// only the scan up to that tag is consumed.
			if (prendCommande(ref res, ref pos, lenT) == getID("OBJT"))
			{
				int lo = prendVal(ref res, ref pos, lenT);
				// The length counts the characters after the length line, so adding the cursor
				// gives the absolute end; a length of 40 read with the cursor then at 100 ends the
				// block at 140.
				lo = lo + pos;
				if (prendCommande(ref res, ref pos, lenT) == getID("ONUM"))
				{
					long b1 = prendCommande(ref res, ref pos, lenT);
				}
				pos = lo;
			}
		}

		//*****************************************************
		//*
		//*  chargePage
		//*
		//*****************************************************

		// Charge une page
		public static void chargePage(ref Design d, int i, ref string res, ref int pos, int lenT)
		{
			// Nothing is read or added unless the next tag is PAGE; the block length fixes ltp in
			// the same way as in chargeObjet.
			if (prendCommande(ref res, ref pos, lenT) == getID("PAGE"))
			{
				PageTVT p = new PageTVT();
				int nObj = 0;

				int ltp = prendVal(ref res, ref pos, lenT);
				ltp = ltp + pos;


				// Each pass consumes one tagged line: the tag is matched against the handlers
				// below, done lets at most one handler read the value, and a line with no handler
				// is discarded.
				while (pos < ltp)
				{
					int done = 0;
					string ch = testeCommande(ref res, ref pos, ltp);
					long c = prendCommande(ref res, ref pos, ltp);
					// The object count is kept in a local variable and used after the block to
					// read that many objects.
					if (c == getID("NOBJ") && done == 0)
					{
						done = 1;
						nObj = prendVal(ref res, ref pos, ltp);
					}

					if (c == getID("NOBJ") && done == 0)
					{
						done = 1;
						p.nbreObjet = prendVal(ref res, ref pos, lenT);
					}

					if (c == getID("PTEM") && done == 0)
					{
						done = 1;
						p.myTemps = prendVal(ref res, ref pos, lenT);
					}
					if (c == getID("PTE2") && done == 0)
					{
						done = 1;
						p.myTempsf = prendVal(ref res, ref pos, lenT);
					}

					if (c == getID("PEAN") && done == 0)
					{
						done = 1;
						p.effetAppName = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("PEAP") && done == 0)
					{
						done = 1;
						p.effetAppParam = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("PEAV") && done == 0)
					{
						done = 1;
						p.effetAppSpeed = prendVal(ref res, ref pos, lenT);
					}
					if (c == getID("PVIS") && done == 0)
					{
						done = 1;
						p.visible = prendVal(ref res, ref pos, lenT);
					}

					if (c == getID("PTDE") && done == 0)
					{
						done = 1;
						p.tempsDepasse = prendVal(ref res, ref pos, lenT);
					}

					if (c == getID("PTPS") && done == 0)
					{
						done = 1;
						p.pointStat = prendVal(ref res, ref pos, lenT);
					}

					// The number between the last '*' and the next ';' becomes condJ; for "x*3;"
					// c1 is 1, c2 is 3 and the substring is "3". A '*' at index 0, no ';' after it
					// or nothing between the two leaves condJ unchanged, while non-numeric text
					// throws out to chargeEmission.
					if (c == getID("PDDE") && done == 0)
					{
						done = 1;
						string ch1 = prendTexte(ref res, ref pos, lenT);


						int c1 = ch1.LastIndexOf("*");
						if (c1 > 0)
						{
							int c2 = ch1.IndexOf(";", c1);
							if (c2 > 0 && ((c2 - (c1 + 1)) > 0))
							{
								p.condJ = int.Parse(ch1.Substring(c1 + 1, c2 - (c1 + 1)));
								string chh = ch1.Substring(0, c1) + ch1.Substring(c2);
							}
						}
					}

					if (c == getID("PDFI") && done == 0)
					{
						done = 1;
						string ch1 = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("PDDJ") && done == 0)
					{
						done = 1;
						string ch1 = prendTexte(ref res, ref pos, lenT);
						p.heurejDebut = prendTemps1(ch1);
					}
					if (c == getID("PDFJ") && done == 0)
					{
						done = 1;
						string ch1 = prendTexte(ref res, ref pos, lenT);
						p.heurejFin = prendTemps1(ch1);
					}

					if (c == getID("PRCL") && done == 0)
					{
						done = 1;
						p.RColor = prendVal(ref res, ref pos, lenT);
					}
					if (c == getID("PGCL") && done == 0)
					{
						done = 1;
						p.GColor = prendVal(ref res, ref pos, lenT);
					}
					if (c == getID("PBCL") && done == 0)
					{
						done = 1;
						p.BColor = prendVal(ref res, ref pos, lenT);
					}

					if (c == getID("VAR1") && done == 0)
					{
						done = 1;
						p.dureePage = prendVal(ref res, ref pos, lenT);
					}

					// VAR2 to VA11 fill JouePage slots 0 to 9 in that order.
					if (c == getID("VAR2") && done == 0)
					{
						done = 1;
						p.JouePage[0] = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("VAR3") && done == 0)
					{
						done = 1;
						p.JouePage[1] = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("VAR4") && done == 0)
					{
						done = 1;
						p.JouePage[2] = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("VAR5") && done == 0)
					{
						done = 1;
						p.JouePage[3] = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("VAR6") && done == 0)
					{
						done = 1;
						p.JouePage[4] = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("VAR7") && done == 0)
					{
						done = 1;
						p.JouePage[5] = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("VAR8") && done == 0)
					{
						done = 1;
						p.JouePage[6] = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("VAR9") && done == 0)
					{
						done = 1;
						p.JouePage[7] = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("VA10") && done == 0)
					{
						done = 1;
						p.JouePage[8] = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("VA11") && done == 0)
					{
						done = 1;
						p.JouePage[9] = prendTexte(ref res, ref pos, lenT);
					}
					if (c == getID("VA12") && done == 0)
					{
						done = 1;
						p.echelle = prendVal(ref res, ref pos, lenT);
					}
					if (c == getID("VA14") && done == 0)
					{
						p.nomPage = prendTexte(ref res, ref pos, lenT);
						done = 1;
					}
					// Skipping to the end of the line lets the next pass start on the following
					// command.
					if (done == 0)
					{
						sauteCommande(ref res, ref pos, ltp);
					}
				}
				// The page is stored before its objects are read; the cursor is reset to the block
				// end, so anything left unread inside the block is ignored, and the objects are
				// read from just after it.
				d.lp.Add(p);
				pos = ltp;
				if (nObj != 0)
					for (int j = 0; j < nObj; j++)
					{
						chargeObjet(ref res, ref pos, lenT);
					}
			}
		}

		/// <summary>
		/// Reads the whole file at once, so the cursor and all lengths are character offsets into
		/// the decoded text. Any exception, from opening the file to a bad number, stops parsing
		/// and puts its message into error. The Design is returned in either case, holding whatever
		/// was read, and error keeps the caller's value when nothing fails.
		/// </summary>
		public static Design chargeEmission(string name, ref string error)
		{
			Design d = new Design();
			d.myName = name;
			try
			{
				System.IO.StreamReader myFile = new System.IO.StreamReader(name);
				string res= myFile.ReadToEnd();
				myFile.Close();
				myFile.Dispose();

				int lenT= res.Length;
				int pos = 0;

				// The text must start with an EMIS block whose length bounds the header loop;
				// otherwise d comes back with only myName set.
				if (prendCommande(ref res, ref pos, lenT) == getID("EMIS"))
				{
					int lte = prendVal(ref res, ref pos, lenT);
					lte = lte + pos;
					while (pos < lte)
					{
						int done = 0;
						string ch = testeCommande(ref res, ref pos, lte);
						long c = prendCommande(ref res, ref pos, lte);
						if (c == getID("VERS") && done == 0)
						{
							done = 1;
							d.Version = prendTexte(ref res, ref pos, lte);
						}
						if (c == getID("ALIA") && done == 0)
						{
							done = 1;
							d.Alias = prendTexte(ref res, ref pos, lte);
						}

						if (c == getID("DURE") && done == 0)
						{
							done = 1;
							d.Duree = prendVal(ref res, ref pos, lte);
						}
						if (c == getID("NPAG") && done == 0)
						{
							done = 1;
							d.nbrePage = prendVal(ref res, ref pos, lte);
						}

						if (c == getID("PDDE") && done == 0)
						{
							done = 1;
							// Same '*' and ';' rule as the PDDE handler in chargePage, here
							// filling the design's condJ.
							string ch1 = prendTexte(ref res, ref pos, lte);
							int c1 = ch1.LastIndexOf("*");
							if (c1 > 0)
							{
								int c2 = ch1.IndexOf(";", c1);

								if (c2 > 0 && ((c2 - (c1 + 1)) > 0))
								{
									d.condJ = int.Parse(ch1.Substring(c1 + 1, c2 - (c1 + 1)));
									string chh = ch1.Substring(0, c1) + ch1.Substring(c2);
								}
							}
						}
						if (c == getID("PDJJ") && done == 0)
						{
							done = 1;
							d.condJP = prendVal(ref res, ref pos, lte);
						}
						if (c == getID("PDFI") && done == 0)
						{
							done = 1;
							string ch1 = prendTexte(ref res, ref pos, lte);
						}
						if (c == getID("PDDJ") && done == 0)
						{
							done = 1;
							string ch1 = prendTexte(ref res, ref pos, lte);
							d.heurejDebut = prendTemps1(ch1);
						}
						if (c == getID("PDFJ") && done == 0)
						{
							done = 1;
							string ch1 = prendTexte(ref res, ref pos, lte);
							d.heurejFin = prendTemps1(ch1);
						}
						if (c == getID("SEN1") && done == 0)
						{
							done = 1;
							d.SENATFL = prendVal(ref res, ref pos, lte);
						}
						if (c == getID("SEN2") && done == 0)
						{
							done = 1;
							d.SENATRecup = prendVal(ref res, ref pos, lte);
						}
						if (c == getID("SEN3") && done == 0)
						{
							done = 1;
							d.SENATConv = prendVal(ref res, ref pos, lte);
						}
						if (c == getID("SEN4") && done == 0)
						{
							done = 1;
							d.SENATTitre = prendVal(ref res, ref pos, lte);
						}
						if (c == getID("SEN5") && done == 0)
						{
							done = 1;
							d.SENATType = prendVal(ref res, ref pos, lte);
						}
						if (c == getID("SEN6") && done == 0)
						{
							done = 1;
							d.SENATLigne1 = prendTexte(ref res, ref pos, lte);
						}
						if (c == getID("SEN7") && done == 0)
						{
							done = 1;
							d.SENATLigne2 = prendTexte(ref res, ref pos, lte);
						}
						if (c == getID("SEN8") && done == 0)
						{
							done = 1;
							d.SENATOrdre = prendVal(ref res, ref pos, lte);
						}
						if (c == getID("RESX") && done == 0)
						{
							done = 1;
							d.resx = prendVal(ref res, ref pos, lte);
						}
						if (c == getID("RESY") && done == 0)
						{
							done = 1;
							d.resy = prendVal(ref res, ref pos, lte);
						}
						if (c == getID("VA19") && done == 0)
						{
							done = 1;
							d.numBDD = prendVal(ref res, ref pos, lte);
						}
						if (c == getID("VA18") && done == 0)
						{
							done = 1;
							d.frontDeskTitle = prendTexte(ref res, ref pos, lte);
						}
						if (c == getID("VA17") && done == 0)
						{
							done = 1;
							d.frontDeskAccess = prendVal(ref res, ref pos, lte);
						}
						// Stepping back six characters (the '$', four tag characters and the
						// comma) returns the cursor to the '$' of the PAGE tag, and break ends the
						// header loop.
						if (c == getID("PAGE") && done == 0)
						{
							pos -= 6;
							break;
						}
						if (done == 0)
						{
							sauteCommande(ref res, ref pos, lte);
						}
					}
					// Pages are read from the end of the header block, one chargePage call per
					// NPAG count, each starting where the previous page's objects ended.
					pos = lte;
					for (int i = 0; i < d.nbrePage; i++)
					{
						chargePage(ref d, i, ref res, ref pos, lenT);
					}
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			return d;
		}
	}
}
