/*
 * Parses a text file of tagged records into a Design that holds a list of PageTVT pages. Each
 * record is a '$', a four-character tag and a comma, followed by a value that runs to the end of
 * the line. getID packs a tag into a long so it can be compared with what prendCommande reads.
 * chargeEmission reads the whole file into one string and passes a single position by ref to every
 * helper, so each call resumes where the previous one stopped. It reads the EMIS header block
 * first, then calls chargePage once for each declared page, and each page then steps over its
 * object blocks with chargeObjet.
 */
using System;
namespace QuaviZo.sources {
///////////////////////////////////
// pages
///////////////////////////////////
[System.Reflection.Obfuscation( Exclude = true )]
public class PageTVT
{
    public int visible;
    public int myTemps;
    public int myTempsf;
    public string effetAppName;
    public string effetAppParam;
    public int effetAppSpeed;
    public int tempsDepasse;
    public int pointStat;
    /// <summary>
    /// Comes from a PDDE line: the number between its last '*' and the next ';'.
    /// </summary>
    public int condJ;
    public int dateDebut;
    public int dateFin;
    public int heurejDebut;
    public int heurejFin;
    /// <summary>
    /// Fixes the length of typeObjet at 50 entries; the NOBJ count stored in nbreObjet is read
    /// separately and is not tied to it.
    /// </summary>
    private const int MAX_OBJET = 50;
    /// <summary>
    /// This is the count of object blocks that follow this page's block; chargePage reads exactly
    /// that many with chargeObjet.
    /// </summary>
    public int nbreObjet;
    public int nbreObjet1;
    public int dureePage;
    public int RColor;
    public int GColor;
    public int BColor;
    public int[] typeObjet = new int[MAX_OBJET];
    public string dateDebutS;
    public string dateFinS;
    public int modeDemarrage;
    public int tempsDemarrage;
    public int echelle;
    /// <summary>
    /// Ten text slots: chargePage fills index 0 from VAR2 through index 9 from VA11, and a slot
    /// whose tag is absent stays null.
    /// </summary>
    public string[] JouePage = new string[10];
    public int rendu;
    public int[] curJP = new int[10];
    public int nouveauModeJP;
    public int etatJP;
    public int paramJP;
    public int keyFramerTime;
    public string nomPage;

    public PageTVT () {
        }
}
//////////////////////
// emissions
//////////////////////
[System.Reflection.Obfuscation( Exclude = true )]
public class Design {
    public string Version;
    /// <summary>
    /// Set from NPAG, this decides how many times chargeEmission calls chargePage, so a file
    /// without NPAG yields no pages.
    /// </summary>
    public int nbrePage;
    public int dateDebut;
    public int dateFin;
    public int heurejDebut;
    public int heurejFin;
    public int Duree;
    public string Alias;
    public int condJ;
    public int condJP;
    public int SENATFL;
    public int SENATRecup;
    public int SENATConv;
    public int SENATTitre;
    public int SENATType;
    public string SENATLigne1;
    public string SENATLigne2;
    public int SENATOrdre;
    public string dateDebutS;
    public string dateFinS;
    public int frontDeskAccess;
    public string frontDeskTitle;
    public int resx;
    public int resy;
    public int numBDD;
    /// <summary>
    /// The path given to chargeEmission, set before any reading, so it is present even when loading
    /// fails.
    /// </summary>
    public string myName;

    /// <summary>
    /// Pages are appended in file order, one for each chargePage call whose first tag is PAGE.
    /// </summary>
    public System.Collections.Generic.List<PageTVT> lp = new System.Collections.Generic.List<PageTVT>();
}

public static class BraraLinCode
 {

        /// <summary>
        /// Packs the first four characters into one long, with the first character in the top byte:
        /// "ABCD" gives 0x41424344. prendCommande builds tags the same way, so the two results
        /// compare equal for the same text.
        /// </summary>
        private static long getID(string ID)
        {
            long r;
            r = ((long)ID[0]) << 24;
            r |= ((long)ID[1]) << 16;
            r|=  ((long)ID[2]) << 8;
            r |= (long)ID[3];
            return r;
        }
        /////////////////////////////////////////////////////////
        private static string testeCommande(ref string res, ref int pos1, int len)
        {
            string retval;
            int pos;


            retval = "";
            // Works on a local copy and never writes pos1 back, so this only peeks: it scans to
            // the next '$' and returns the four characters after it, or "" when no '$' is found.
            pos = pos1;
            while ((res[pos] != '$') && (pos < len))
            {
                pos++;
            }
            if (res[pos] == '$')
            {
                pos++;
                retval = res.Substring(pos, 4);
            }
            return retval;
        }
        ///////////////////////////////
        private static long prendCommande(ref string res, ref int pos, int len)
        {
            long retval;

            retval = 0;
            // Skips ahead to the next '$', which lets stray text between records be passed over.
            while ((res[pos] != '$') && (pos < len))
            {
                pos += 1;
            }
            if ((res[pos] == '$'))
            {
                pos += 1;
                // A tag counts only when a comma sits right after its four characters. For
                // "$PEAV,12" read from 0, pos becomes 1 after the '$', res[5] is ',', the tag is
                // packed and pos ends at 6 on "12". Without the comma the result is 0 and pos
                // stays just past the '$', so no handler matches.
                if (res[pos + 4] == ',')
                {
                    retval = ((long)res[pos]) << 24;
                    retval |= ((long)res[pos + 1]) << 16;
                    retval |= ((long)res[pos + 2]) << 8;
                    retval |= (long)res[pos + 3];
                    pos += 5;
                }
            }
            return retval;
        }

        /////////
        private static int prendVal(ref string res, ref int pos, int len)
        {
            int b;
            int initial_pos;
            string retval;
            int result;

            b = 0;
            initial_pos = pos;
            try
            {
                // Reads up to the next '\n' or len, whichever comes first.
                while ((pos < len) && (res[pos] != '\n'))
                {
                    pos = pos + 1;
                }
                b = pos - initial_pos;
                // Drops one trailing '\r' so CRLF files parse too: for "250\r\n", b is 4, then 3,
                // and "250" gives 250.
                if(b > 0 && res[pos - 1] == '\r')
                {
                    b--;
                }
                // pos always moves one past the newline, ready for the next record.
                pos = pos + 1;
                if (b > 0)
                {
                    retval = res.Substring(initial_pos, b);
                    result = int.Parse(retval);
                    return result;
                }


            }
            catch 
            {
            }
            // Empty lines give 0, and so does any text int.Parse rejects, since the exception is
            // swallowed.
            return 0;
        }

        //////////////////////////////
        private static string prendTexte(ref string res, ref int pos, int len)
        {
            int initial_pos;
            int b;
            string result;

            result = "";
            initial_pos = pos;
            // Uses the same line rule as prendVal but returns the raw text. An empty line gives ""
            // rather than null.
            while ((pos < len) && (res[pos] != '\n'))
            {
                pos = pos + 1;
            }
            b = pos - initial_pos;
            if(b > 0 && res[pos - 1] == '\r')
            {
                b--;
            }
            // This step also runs at the end of the data, so pos can finish at len + 1.
            pos += 1;
            if (b > 0)
            {
                result = res.Substring(initial_pos, b);
            }

            return result;
        }
        /////////////////
        private static void sauteCommande(ref string res, ref int pos, int len)
        {
            // Discards the rest of the current line, including its '\n', so a record whose tag no
            // handler knows is passed over whole.
            while((pos< len) && (res[pos] != '\n'))
            {
                pos = pos + 1;
            }
            pos += 1;
        }
        ////////////////////////////////////
        private static int prendTemps1(string chaine)
        {
            int retval;

            retval = 0;
            return retval;
        }

        /*************** charge objet *************************************/
        public static void chargeObjet(ref string res, ref int pos, int  lenT)
        {
            long commande;
            int len;

            commande = prendCommande(ref res, ref pos, lenT);
            // If the first tag is not OBJT, pos stays wherever prendCommande stopped.
            if (commande == getID("OBJT"))
            {
                len = prendVal(ref res, ref pos, lenT);
                // The OBJT value is a length counted from the start of the next line. Adding pos
                // turns it into the absolute end of the object block.
                len += pos;
                commande = prendCommande(ref res, ref pos, lenT);
                if (commande == getID("ONUM"))
                {                    
                    commande = prendCommande(ref res, ref pos, lenT);
                }
                // Jumps to that end whatever the ONUM reads consumed. The object's contents are
                // passed over and nothing is stored.
                pos = len;
            }
        }

        /////////////////////////////////////
        /////////////////                     *******************************/
        public static void chargePage(ref Design d,
                                      int i,
                                      ref string res,
                                      ref int pos,                                                
                                      int lenT)
        {
            long commande;
            int len;
            string dejaPris = "";
            string res1;
            string res2;
            string res3;
            int pos3;
            int nbObjetT;



            // A new page is built on every call but reaches d.lp only when the first tag is PAGE.
            PageTVT pt = new PageTVT();
            nbObjetT = 0;
            commande = prendCommande(ref res, ref pos, lenT);
            if (commande == getID("PAGE"))
            {
                len = prendVal(ref res, ref pos, lenT);
                // For "$PAGE,120\n" read from 0, pos is 10 after the value line, so the block ends
                // at 130.
                len += pos;


                while (pos < len)
                {
                    // Reset for each record. It lets the final check tell whether any handler took
                    // the record.
                    int okok = 0;
                    dejaPris = testeCommande(ref res, ref pos, len);
                    commande = prendCommande(ref res, ref pos, len);
                    if ((commande == getID("NOBJ")) && (okok == 0))
                    {
                        okok = 1;
                        nbObjetT=prendVal(ref res, ref pos, len);
                        pt.nbreObjet = nbObjetT;
                    }
                    if ((commande == getID("PTEM")) && (okok == 0))
                    {
                        okok = 1;
                        // Apart from NOBJ, the handlers read their value bounded by lenT, the
                        // whole text, not by the block end. A value line is still stopped by its
                        // own '\n'.
                        pt.myTemps = prendVal(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("PTE2")) && (okok == 0))
                    {
                        okok = 1;
                        pt.myTempsf = prendVal(ref res, ref pos, lenT);
                    }

                    if ((commande == getID("PEAN")) && (okok == 0))
                    {
                        okok = 1;
                        pt.effetAppName = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("PEAP")) && (okok == 0))
                    {
                        okok = 1;
                        pt.effetAppParam = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("PEAV")) && (okok == 0))
                    {
                        okok = 1;
                        pt.effetAppSpeed = prendVal(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("PVIS")) && (okok == 0))
                    {
                        okok = 1;
                        pt.visible = prendVal(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("PTDE")) && (okok == 0))
                    {
                        okok = 1;
                        pt.tempsDepasse = prendVal(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("PTPS")) && (okok == 0))
                    {
                        okok = 1;
                        pt.pointStat = prendVal(ref res, ref pos, lenT);
                    }

                    if ((commande == getID("PDDE")) && (okok == 0))
                    {
                        okok = 1;
                        res3 = prendTexte(ref res, ref pos, lenT);
                        // For "ab*3;cd", LastIndexOf gives 2 and the ';' is at 4, so Substring(3,
                        // 1) yields "3" and condJ becomes 3.
                        pos3 = res3.LastIndexOf('*');
                        // A '*' at index 0, or no '*' at all, leaves condJ unchanged. So does a
                        // ';' directly after the '*'.
                        if (pos3 > 0)
                        {
                            int nextPos = res3.IndexOf(';',pos3);

                            if(nextPos > 0 && nextPos - (pos3 + 1) > 0)
                            {
                                // This parse is not guarded. Non-numeric text between '*' and ';'
                                // throws out of chargePage up to chargeEmission's catch.
                                pt.condJ = int.Parse(res3.Substring(pos3 + 1, nextPos - (pos3 + 1)));
                                res2 = res3.Substring(0,pos3) + res3.Substring(nextPos);
                            }
                        }
                    }

                    if ((commande == getID("PDFI")) && (okok == 0))
                    {
                        okok = 1;
                        // The text is read only to move pos past this line.
                        res1 = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("PDDJ")) && (okok == 0))
                    {
                        okok = 1;
                        res1 = prendTexte(ref res, ref pos, lenT);
                        pt.heurejDebut = prendTemps1(res1);
                    }
                    if ((commande == getID("PDFJ")) && (okok == 0))
                    {
                        okok = 1;
                        res1 = prendTexte(ref res, ref pos, lenT);
                        pt.heurejFin = prendTemps1(res1);
                    }
                    if ((commande == getID("PRCL")) && (okok == 0))
                    {
                        okok = 1;
                        pt.RColor = prendVal(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("PGCL")) && (okok == 0))
                    {
                        okok = 1;
                        pt.GColor = prendVal(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("PBCL")) && (okok == 0))
                    {
                        okok = 1;
                        pt.BColor = prendVal(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VAR1")) && (okok == 0))
                    {
                        okok = 1;
                        pt.dureePage = prendVal(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VAR2")) && (okok == 0))
                    {
                        okok = 1;
                        pt.JouePage[0] = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VAR3")) && (okok == 0))
                    {
                        okok = 1;
                        pt.JouePage[1] = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VAR4")) && (okok == 0))
                    {
                        okok = 1;
                        pt.JouePage[2] = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VAR5")) && (okok == 0))
                    {
                        okok = 1;
                        pt.JouePage[3] = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VAR6")) && (okok == 0))
                    {
                        okok = 1;
                        pt.JouePage[4] = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VAR7")) && (okok == 0))
                    {
                        okok = 1;
                        pt.JouePage[5] = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VAR8")) && (okok == 0))
                    {
                        okok = 1;
                        pt.JouePage[6] = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VAR9")) && (okok == 0))
                    {
                        okok = 1;
                        pt.JouePage[7] = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VA10")) && (okok == 0))
                    {
                        okok = 1;
                        pt.JouePage[8] = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VA11")) && (okok == 0))
                    {
                        okok = 1;
                        pt.JouePage[9] = prendTexte(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VA12")) && (okok == 0))
                    {
                        okok = 1;
                        pt.echelle = prendVal(ref res, ref pos, lenT);
                    }
                    if ((commande == getID("VA14")) && (okok == 0))
                    {
                        okok = 1;
                        pt.nomPage = prendTexte(ref res, ref pos, lenT);
                    }
                    // Unknown tags, and lines where no comma followed the tag, are skipped to the
                    // next newline.
                    if (okok == 0)
                    {
                        sauteCommande(ref res, ref pos, len);
                    }
                }

                // The page is added before its objects are read, so a failure in chargeObjet still
                // leaves it in d.lp.
                d.lp.Add(pt);

                // Resumes at the block end, wherever the last record left pos, so the object
                // blocks must directly follow the PAGE block.
                pos = len;
                if(nbObjetT !=0)
                {
                    // Each pass consumes one OBJT block. If there are fewer blocks than NOBJ
                    // declares, the extra passes read into the next page's data.
                    for(int j=0; j < nbObjetT; j++)
                    {
                        chargeObjet(ref res, ref pos, lenT);
                    }
                }

            }
        }

        /////////////////////////////
        public static Design chargeEmission(string name, ref string error)
        {
            long commande;
            int len;
            string dejaPris = "";
            string res1;
            string res2;
            int pos3;

            // myName is set before the try, so the returned Design names its file even when
            // opening or parsing fails.
            Design d = new Design();

            d.myName = name;
            try
            {
                System.IO.StreamReader TextePart = new System.IO.StreamReader(name);
                string res = TextePart.ReadToEnd();
                TextePart.Close();
                TextePart.Dispose();
                // The whole file is held in one string, and lenT bounds every later read.
                int lenT = res.Length;
                int pos = 0;
                commande = prendCommande(ref res, ref pos, lenT);
                // If the first tag is anything but EMIS, an empty Design comes back with no error
                // set.
                if (commande == getID("EMIS"))
                {
                    len = prendVal(ref res, ref pos, lenT);
                    // Uses the same length rule as chargePage: the EMIS value counts characters
                    // from the line after it.
                    len += pos;

                    while (pos < len)
                    {
                        int okok = 0;
                        dejaPris = testeCommande(ref res, ref pos, len);
                        commande = prendCommande(ref res, ref pos, len);
                        if ((commande == getID("VERS")) && (okok == 0))
                        {
                            okok = 1;
                            d.Version = prendTexte(ref res, ref pos, len);
                        }
                        if ((commande == getID("ALIA")) && (okok == 0))
                        {
                            okok = 1;
                            d.Alias = prendTexte(ref res, ref pos, len);
                        }
                        if ((commande == getID("DURE")) && (okok == 0))
                        {
                            okok = 1;
                            d.Duree = prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("NPAG")) && (okok == 0))
                        {
                            okok = 1;
                            d.nbrePage = prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("PDDE")) && (okok == 0))
                        {
                            okok = 1;
                            res2 = prendTexte(ref res, ref pos, len);
                            pos3 = res2.LastIndexOf('*');
                            // Same '*' and ';' rule as a page's PDDE, applied to the Design's
                            // condJ.
                            if (pos3 > 0)
                            {
                                int nextPos = res2.IndexOf(';', pos3);

                                if (nextPos > 0 && nextPos - (pos3 + 1) > 0)
                                {
                                    d.condJ = int.Parse(res2.Substring(pos3 + 1, nextPos - (pos3 + 1)));
                                    res1 = res2.Substring(0, pos3) + res2.Substring(nextPos);
                                }
                            }
                        }
                        if ((commande == getID("PDJJ")) && (okok == 0))
                        {
                            okok = 1;
                            d.condJP = prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("PDFI")) && (okok == 0))
                        {
                            okok = 1;
                            res2 = prendTexte(ref res, ref pos, len);
                        }
                        if ((commande == getID("PDDJ")) && (okok == 0))
                        {
                            okok = 1;
                            res2 = prendTexte(ref res, ref pos, len);
                            d.heurejDebut = prendTemps1(res2);
                        }
                        if ((commande == getID("PDFJ")) && (okok == 0))
                        {
                            okok = 1;
                            res2 = prendTexte(ref res, ref pos, len);
                            d.heurejFin = prendTemps1(res2);
                        }
                        if ((commande == getID("SEN1")) && (okok == 0))
                        {
                            okok = 1;
                            d.SENATFL = prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("SEN2")) && (okok == 0))
                        {
                            okok = 1;
                            d.SENATRecup = prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("SEN3")) && (okok == 0))
                        {
                            okok = 1;
                            d.SENATConv = prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("SEN4")) && (okok == 0))
                        {
                            okok = 1;
                            d.SENATTitre = prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("SEN5")) && (okok == 0))
                        {
                            okok = 1;
                            d.SENATType = prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("SEN6")) && (okok == 0))
                        {
                            okok = 1;
                            d.SENATLigne1 = prendTexte(ref res, ref pos, len);
                        }
                        if ((commande == getID("SEN7")) && (okok == 0))
                        {
                            okok = 1;
                            d.SENATLigne2 = prendTexte(ref res, ref pos, len);
                        }
                        if ((commande == getID("SEN8")) && (okok == 0))
                        {
                            okok = 1;
                            d.SENATOrdre = prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("RESX")) && (okok == 0))
                        {
                            okok = 1;
                            d.resx = prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("RESY")) && (okok == 0))
                        {
                            okok = 1;
                            d.resy = prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("VA19")) && (okok == 0))
                        {
                            okok = 1;
                            d.numBDD= prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("VA18")) && (okok == 0))
                        {
                            okok = 1;
                            d.frontDeskTitle = prendTexte(ref res, ref pos, len);
                        }
                        if ((commande == getID("VA17")) && (okok == 0))
                        {
                            okok = 1;
                            d.frontDeskAccess = prendVal(ref res, ref pos, len);
                        }
                        if ((commande == getID("PAGE")) && (okok == 0))
                        {
                            // Six is the length of "$PAGE,", so pos steps back to the start of
                            // that tag before the loop ends.
                            pos -= 6;
                            break;
                        }
                        if (okok == 0)
                        {
                            sauteCommande(ref res, ref pos, len);
                        }
                    }
                    // pos is then set to the EMIS block end in every case, so page reading always
                    // starts there.
                    pos = len;
                    // Each chargePage call reads one PAGE block and its object blocks, and appends
                    // one page.
                    for (int i = 0; i < d.nbrePage; i++)
                    {
                        chargePage(ref d,i,ref res, ref pos, lenT);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, from opening the file, from an index past the end of the text, or
                // from the PDDE parse, ends parsing. The message goes to error and the partly
                // filled Design is still returned.
                error = ex.Message;
            }
            // error is written only on failure, so a caller must clear it beforehand to tell
            // success from failure.
            return d;
        }



}


}
