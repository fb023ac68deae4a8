using System;
using System.IO;
using Calrefen.ePass;

namespace Calrefen.ePass.Example
{
    /// <summary>
    /// Example of API 3: initialises, lists the readers, reads the document on the first reader
    /// that has one with the key given (its MRZ, its second line or its CAN), prints its MRZ and
    /// name and stores its face. Arguments: key [face file].
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: ePassApi3Example key [face file]");
                return 2;
            }
            string faceFile = args.Length > 1 ? args[1] : "face.jpg";

            Api.Initialize();
            try
            {
                foreach (string name in Api.Readers())
                    Console.WriteLine("Reader: " + name);
                string reader;
                try
                {
                    reader = Api.WaitForPassport(Api.READER_ANY, 5000);
                }
                catch (ePassException)
                {
                    Console.WriteLine("No document on any reader.");
                    return 1;
                }
                Console.WriteLine("Document on: " + reader);

                // The flat keys of a SimpleProcessor: the MRZ and the face.
                using (var simple = new SimpleProcessor(reader))
                {
                    if (!simple.Perform(PerformScenario.Default, args[0]))
                    {
                        Console.WriteLine("The document could not be read with this key.");
                        return 1;
                    }
                    Console.WriteLine("MRZ: " + simple.MRZ);
                    File.WriteAllBytes(faceFile, simple.BiometricFaceImgData);
                    Console.WriteLine("Face: " + faceFile + " (" + simple.BiometricFaceImgFormat + ")");
                }

                // The sections of a Processor: the parsed MRZ and the personal details.
                using (var processor = new Processor(reader))
                {
                    if (!processor.Perform(PerformScenario.Default, args[0]))
                        return 1;
                    MRZData mrz = processor.MRZData;
                    Console.WriteLine("Name: " + mrz.FullName);
                    Console.WriteLine("Document number: " + mrz.DocumentNumber + ", born " + mrz.BirthDateIso + ", expires " + mrz.ExpiryDateIso);
                    if (processor.PersonalDetails != null)
                        Console.WriteLine("Full name (DG11): " + processor.PersonalDetails.FullName);
                    Console.WriteLine("Passive authentication: " + processor.Session.PassiveAuthentication);
                }
                return 0;
            }
            finally
            {
                Api.Terminate();
            }
        }
    }
}
