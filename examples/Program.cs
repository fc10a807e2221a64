// Exemple : les bibliothèques ensemble, comme leurs appelants s'en servent.
// Usage : mono Example.exe <dossier des décodeurs JMRI> <dossier des fiches locos> <port du SPROG>
using System;
using System.Collections.Generic;
using BrireNex.Sprog;
using LibDccDomain;

namespace Example
{
    public static class Program
    {
        private const int LOCO_ADDRESS = 45;

        public static int Main(string[] args)
        {
            // Exit codes: 1 for bad usage, 3 when no decoder is found, 2 when the SPROG fails to
            // start, 0 on success.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage : Example <dossier des décodeurs> <dossier des fiches locos> <port du SPROG>");
                return 1;
            }

            // Définitions des décodeurs
            List<JmriDccDecoder> listDecoders = new DALJmriDccDecoder(args[0], null).LoadAllFiles(true);
            foreach (JmriDccDecoder decoder in listDecoders)
                Console.WriteLine("Décodeur : " + decoder.FamilyWithModelsInfo);
            if (listDecoders.Count == 0)
            {
                Console.Error.WriteLine("Aucun décodeur dans " + args[0]);
                return 3;
            }

            // Fiche locomotive dont les CV d'adresse viennent du traducteur
            LocoFile locoFile = new LocoFile { Name = "BB 9201", Comment = "Exemple", LocomotiveOwner = "Atelier",
                LocomotiveManufacturer = "Roco", DccDecoderFamilyName = listDecoders[0].Family, DccDecoderModel = listDecoders[0].ListModels[0].Name };
            // CV29's default is passed so only its addressing bit changes. Address 45 is short, so
            // CV1 = 45 and the 0x20 bit of CV29 is cleared.
            locoFile.DccActionsList = new DccTranslator(listDecoders[0]).TranslateLocomotiveID(LOCO_ADDRESS, listDecoders[0].GetCV(29).DefaultValue);

            // Ecriture des CV sur la voie de programmation, puis relecture du CV1
            SprogDevice sprog = new SprogDevice { PortName = args[2] };
            long lrc = sprog.InitSprog();
            Console.WriteLine("SPROG : {0}", lrc == 0 ? sprog.DeviceIdentification : sprog.GetErrMsgFor(lrc));
            if (lrc != 0)
                return 2;
            foreach (DccAction action in locoFile.DccActionsList)
                Console.WriteLine("Ecriture CV{0} = {1} : {2}", action.CvAddress, action.CvValue, sprog.GetErrMsgFor(sprog.WriteCV(action.CvAddress, action.CvValue)));
            int iCv1;
            lrc = sprog.ReadCV(1, out iCv1);
            Console.WriteLine("Lecture CV1 : {0}", lrc == 0 ? iCv1.ToString() : sprog.GetErrMsgFor(lrc));
            sprog.CloseSprog();

            // Fiche enregistrée, rechargée et retrouvée par son adresse
            DALJmriLocoFile dalLocoFile = new DALJmriLocoFile(args[1]);
            dalLocoFile.SaveLocoFile(locoFile);
            // All saved files are reloaded, so other files that already use address 45 are listed
            // too.
            List<LocoFile> listFound = LocoFileSearcher.ApplyResearch(dalLocoFile.LoadAllLocoFiles(), LOCO_ADDRESS);
            foreach (LocoFile found in listFound)
                Console.WriteLine("Fiche trouvée à l'adresse {0} : {1} ({2})", LOCO_ADDRESS, found.Name, found.FileFileName);
            return 0;
        }
    }
}
