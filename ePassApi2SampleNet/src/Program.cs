/*
 * Runs a console menu over the ePass framework that picks a card reader, reads an electronic
 * passport by BAC or PACE or an EU driving licence by BAP, and toggles the reader antenna. Main
 * initializes the framework once, loops on showMenu until it returns false, and finalizes the
 * framework in a finally block. Two static fields carry state between menu choices: the chosen
 * reader name and a program-side antenna flag. Every read flow and the antenna toggle call
 * selectReaderRefreshReaderList first when no reader is chosen. Each read flow then opens a
 * Passport object on the active reader, initializes and authenticates it with an MRZ typed at the
 * console, reads data groups, and releases the object with a card reset in a finally block.
 */
using System;
using System.IO;
using Calrefen.EPass;
using Calrefen.EPass.Types;

namespace ePassApi2SampleNet
{
    class Program
    {
        /// <summary>
        /// Name of the reader chosen from the framework's list. The empty string means none has
        /// been chosen yet, and the read and antenna methods test for exactly that value before
        /// prompting for a reader.
        /// </summary>
        private static string s_activeReader = "";
        /// <summary>
        /// Program-side record of the antenna state, starting at true. Only SwitchAntenna flips it,
        /// after its framework call returns, and it is never read back from the reader. It decides
        /// both the menu label and which framework call the next toggle makes.
        /// </summary>
        private static bool s_antennaActive = true;

        /// <summary>
        /// InitializeFramework sits inside the try, so FinalizeFramework runs even if
        /// initialization or a menu action throws past showMenu. Every other Framework call happens
        /// between these two.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                Framework.Instance.InitializeFramework();

                // The loop body is empty because showMenu does all the work, and it returns false
                // only for choice 0.
                while (showMenu())
                {
                }
            }
            finally
            {
                Framework.Instance.FinalizeFramework();
            }
        }

        /// <summary>
        /// Prints the menu, reads one line and dispatches, returning false only to end the program.
        /// Any exception from an action or from parsing the input is printed and answered with
        /// true. A failed card read or an entry like "abc" therefore returns to the menu instead of
        /// ending Main.
        /// </summary>
        private static bool showMenu()
        {
            try
            {
                Console.WriteLine("");
                Console.WriteLine("------ Menu------------------");
                Console.WriteLine("0 - exit program");
                Console.WriteLine("1 - select reader / refresh reader list");
                Console.WriteLine("2 - read passport (BAC)");
                Console.WriteLine("3 - read passport (PACE)");
                Console.WriteLine("4 - read EU IDL (BAP)");
                // The menu label mirrors s_antennaActive, so it offers the opposite of the current
                // state.
                if (s_antennaActive == true)
                {
                    Console.WriteLine("6 - Deactivate Antenna\r\n");
                }
                else
                {
                    Console.WriteLine("6 - Activate Antenna\r\n");
                }

                // Convert.ToInt32 throws a FormatException for text that is not an integer, and
                // that lands in the catch below. At end of input ReadLine returns null, which
                // Convert.ToInt32 turns into 0, so the program exits.
                switch (Convert.ToInt32(Console.ReadLine()))
                {
                    case 0:
                        return false;
                    case 1:
                        selectReaderRefreshReaderList();
                        break;
                    case 2:
                        readPassportBAC();
                        break;
                    case 3:
                        readPassportPACE();
                        break;
                    case 4:
                        readEUIDL();
                        break;
                    case 6:
                        SwitchAntenna();
                        break;
                    // Any number without a case, including 5 and negatives, falls here, and the
                    // menu is simply shown again.
                    default:
                        break;
                }
                return true;
            }
            catch (Exception e)
            {
                // Formatting the exception prints its full ToString text, stack trace included.
                Console.WriteLine("Exception occurred! {0}", e);
                return true;
            }
        }

        /// <summary>
        /// Lists the readers the framework reports, numbered from 0, and loops until the user
        /// enters an index inside the list, then stores that reader name. With an empty list it
        /// returns after printing the header and prompt, leaving s_activeReader as it was. A
        /// non-numeric entry throws out of the loop to showMenu's handler without changing the
        /// selection.
        /// </summary>
        private static void selectReaderRefreshReaderList()
        {
            // Get reader list
            string[] sReaderList = Framework.Instance.GetPassportReaderList();
            Console.WriteLine("------ Reader List-----------");

            // Print reader list
            for (int i = 0; i < sReaderList.Length; i++)
            {
                Console.WriteLine("{0} - {1}", i, sReaderList[i]);
            }
            Console.WriteLine("----------------------------");
            Console.WriteLine("Select reader from list...");

            if (sReaderList.Length == 0)
                return;

            // The initial 0 is always replaced by the first entry before the range test runs.
            int index = 0;
            do
            {
                // Out-of-range entries repeat the prompt silently, for example 2 or -1 when two
                // readers exist and only 0 and 1 are valid.
                index = Convert.ToInt32(Console.ReadLine());
            } while ((index >= sReaderList.Length) || (index < 0));

            s_activeReader = sReaderList[index];
        }

        /// <summary>
        /// Reads a passport with BAC: it prompts for the MRZ, authenticates, and lists the data
        /// groups named in the SOD. It then prints the chip MRZ and checks DG1, saves the face
        /// image and checks DG2, and prints and checks DG11 and DG12 only when the SOD list
        /// contains them. Framework exceptions reach showMenu after the finally block releases the
        /// passport.
        /// </summary>
        private static void readPassportBAC()
        {
            // Check if an active reader is selected
            if (s_activeReader == "")
                selectReaderRefreshReaderList();

            Passport passport = Framework.Instance.GetPassport(s_activeReader, ShareMode.Shared);
            try
            {
                // Check passport
                if (passport == null)
                {
                    Console.WriteLine("Error! Passport is null");
                    // Returning here still runs the finally block, which skips Release because
                    // passport is null.
                    return;
                }

                Console.WriteLine("Enter MRZ of passport...");
                string sMRZ = Console.ReadLine();
                Console.WriteLine("");

                // Initialize / authenticate
                passport.Initialize(ShareMode.Shared);
                // The typed MRZ line is passed as the access secret. Initialize comes before
                // Authenticate, and both come before any data group read below.
                passport.Authenticate(AuthenticationType.BAC, sMRZ, SecretType.MRZ, false);

                // Get datagroups from passport application
                int[] iDatagroups = passport.GetDatagroups(FileType.SOD);

                // Print datagroup list
                Console.WriteLine("Available datagroups:");
                for (int i = 0; i < iDatagroups.Length; i++)
                {
                    // Items are separated by commas and the last is followed by two newlines. For
                    // example, [1, 2, 11] prints as "1,2,11" followed by a blank line, and an
                    // empty array prints nothing here.
                    Console.Write("{0}{1}", iDatagroups[i], (i == iDatagroups.Length - 1 ? Environment.NewLine + Environment.NewLine : ","));
                }

                // Read SOD
                passport.ReadFile(FileType.SOD);
                // The SOD is read explicitly before the first CheckDatagroupHash call in this
                // method.
                Console.WriteLine("Read SOD");

                // Get and print MRZ
                string sMRZChip = passport.GetMrz((int)DataGroup.DG1);
                // DG1 and DG2 are read and checked without consulting iDatagroups, unlike DG11 and
                // DG12 further down, which are gated by hasDataGroup.
                Console.WriteLine("MRZ on chip:{0}{1}{2}", Environment.NewLine, sMRZChip, Environment.NewLine);

                // Check hash of datagroup 1 to make sure MRZ is not forged
                AuthenticationResult ret = passport.CheckDatagroupHash((int)DataGroup.DG1);
                // Results other than Valid and Invalid print nothing for this group.
                if (ret == AuthenticationResult.Valid)
                {
                    Console.WriteLine("DG1 hash is OK");
                }
                else if (ret == AuthenticationResult.Invalid)
                {
                    Console.WriteLine("DG1 hash is NOT OK");
                }

                // Retrieve image if available
                BiometricImage image = passport.GetImages((int)FeatureGroup.FaceBiometrics)[0];
                // The image is converted to PNG before saving. The file name is fixed, so each
                // read flow writes the same chipImage.png in the user's temp folder and replaces
                // any earlier image.
                if (image != null)
                {
                    Console.WriteLine("Facial image on chip:");
                    Console.WriteLine("Format: {0} / Subtype: {1}", image.Format, image.Subtype);

                    // Convert image to PNG
                    image = Framework.Instance.ConvertImage(image, ImageFormat.Png);

                    // Store image in the temp folder
                    image.Image.Save(Path.Combine(Path.GetTempPath(), "chipImage.png"));
                    Console.WriteLine("Stored as '{0}'{1}", Path.Combine(Path.GetTempPath(), "chipImage.png"), Environment.NewLine);
                }

                // Check hash of datagroup 2 to make sure image is not forged
                ret = passport.CheckDatagroupHash((int)DataGroup.DG2);
                if (ret == AuthenticationResult.Valid)
                {
                    Console.WriteLine("DG2 hash is OK");
                }
                else if (ret == AuthenticationResult.Invalid)
                {
                    Console.WriteLine("DG2 hash is NOT OK");
                }
                Console.WriteLine(Environment.NewLine);

                // Check if datagroup 11 is available
                if (hasDataGroup(iDatagroups, (int)DataGroup.DG11))
                {
                    // Read personal details
                    PersonalDetails personalDetails = passport.GetPersonalDetails();

                    // Print personal details
                    if (personalDetails != null)
                    {
                        Console.WriteLine("Personal Details:");

                        // Each null text field prints as an empty value, so every key line appears
                        // whatever the chip holds. OtherNames is an array joined with ", ", so
                        // {"X", "Y"} becomes "X, Y", and a null or empty array gives an empty
                        // value.
                        Console.WriteLine("DocNumber=" + (personalDetails.DocNumber ?? string.Empty));
                        Console.WriteLine("FullName=" + (personalDetails.FullName ?? string.Empty));
                        Console.WriteLine("OtherNames=" + ((personalDetails.OtherNames != null) && (personalDetails.OtherNames.Length > 0) ? string.Join(", ", personalDetails.OtherNames) : string.Empty));
                        Console.WriteLine("PermanentAddress=" + (personalDetails.PermanentAddress ?? string.Empty));
                        Console.WriteLine("PersonalNumber=" + (personalDetails.PersonalNumber ?? string.Empty));
                        Console.WriteLine("PersonalSummary=" + (personalDetails.PersonalSummary ?? string.Empty));
                        Console.WriteLine("PlaceOfBirth=" + (personalDetails.PlaceOfBirth ?? string.Empty));
                        Console.WriteLine("Profession=" + (personalDetails.Profession ?? string.Empty));
                        Console.WriteLine("TDNumbers=" + (personalDetails.TDNumbers ?? string.Empty));
                        Console.WriteLine("TelephoneNumber=" + (personalDetails.TelephoneNumber ?? string.Empty));
                        Console.WriteLine("Title=" + (personalDetails.Title ?? string.Empty));
                    }

                    // Check hash of datagroup 11 to make sure personal details are not forged
                    ret = passport.CheckDatagroupHash((int)DataGroup.DG11);
                    // The DG11 hash check runs even when GetPersonalDetails returned null.
                    if (ret == AuthenticationResult.Valid)
                    {
                        Console.WriteLine("DG11 hash is OK");
                    }
                    else if (ret == AuthenticationResult.Invalid)
                    {
                        Console.WriteLine("DG11 hash is NOT OK");
                    }
                }
                else
                {
                    Console.WriteLine("DG11 not available");
                }
                Console.WriteLine(Environment.NewLine);

                // Check if datagroup 12 is available
                if (hasDataGroup(iDatagroups, (int)DataGroup.DG12))
                {
                    // Read document details
                    DocumentDetails documentDetails = passport.GetDocumentDetails();

                    // Print document details
                    if (documentDetails != null)
                    {
                        Console.WriteLine("Document Details:");

                        // Document details follow the same rule: a null field prints its key with
                        // an empty value.
                        Console.WriteLine("DateOfIssue=" + (documentDetails.DateOfIssue ?? string.Empty));
                        Console.WriteLine("Endorsements=" + (documentDetails.Endorsements ?? string.Empty));
                        Console.WriteLine("IssuingAuthority=" + (documentDetails.IssuingAuthority ?? string.Empty));
                        Console.WriteLine("PersonalizationTime=" + (documentDetails.PersonalizationTime ?? string.Empty));
                        Console.WriteLine("SerialNumberOfPersonalizationSystem=" + (documentDetails.SerialNumberOfPersonalizationSystem ?? string.Empty));
                        Console.WriteLine("TaxExitRequirements=" + (documentDetails.TaxExitRequirements ?? string.Empty));
                    }

                    // Check hash of datagroup 12 to make sure document details are not forged
                    ret = passport.CheckDatagroupHash((int)DataGroup.DG12);
                    if (ret == AuthenticationResult.Valid)
                    {
                        Console.WriteLine("DG12 hash is OK");
                    }
                    else if (ret == AuthenticationResult.Invalid)
                    {
                        Console.WriteLine("DG12 hash is NOT OK");
                    }
                }
                else
                {
                    Console.WriteLine("DG12 not available");
                }
                Console.WriteLine(Environment.NewLine);
            }
            finally
            {
                // Release passport object to free resources
                if (passport != null)
                    passport.Release(DisconnectMode.ResetCard);
            }
        }

        /// <summary>
        /// Same steps as the BAC read, except that it authenticates with PACE and lists data groups
        /// from EF.COM instead of the SOD. The SOD is still read explicitly before the hash
        /// checks.
        /// </summary>
        private static void readPassportPACE()
        {
            // Check if an active reader is selected
            if (s_activeReader == "")
                selectReaderRefreshReaderList();

            // Same reader fallback, null handling and release as the BAC flow.
            Passport passport = Framework.Instance.GetPassport(s_activeReader, ShareMode.Shared);
            try
            {
                // Check passport
                if (passport == null)
                {
                    Console.WriteLine("Error! Passport is null");
                    return;
                }

                Console.WriteLine("Enter MRZ of passport...");
                string sMRZ = Console.ReadLine();
                Console.WriteLine("");

                // Initialize / authenticate
                passport.Initialize(ShareMode.Shared);
                // PACE also takes the typed MRZ as its secret, so the user sees the same prompt as
                // for BAC.
                passport.Authenticate(AuthenticationType.PACE, sMRZ, SecretType.MRZ, false);

                // Get datagroups from passport application
                int[] iDatagroups = passport.GetDatagroups(FileType.COM);

                // Print datagroup list
                Console.WriteLine("Available datagroups:");
                // This list comes from EF.COM, so the DG11 and DG12 availability tests below match
                // against EF.COM entries rather than the SOD.
                for (int i = 0; i < iDatagroups.Length; i++)
                {
                    Console.Write("{0}{1}", iDatagroups[i], (i == iDatagroups.Length - 1 ? Environment.NewLine + Environment.NewLine : ","));
                }

                // Read SOD
                passport.ReadFile(FileType.SOD);
                Console.WriteLine("Read SOD");

                // Get and print MRZ
                string sMRZChip = passport.GetMrz((int)DataGroup.DG1);
                Console.WriteLine("MRZ on chip:{0}{1}{2}", Environment.NewLine, sMRZChip, Environment.NewLine);

                // Check hash of datagroup 1 to make sure MRZ is not forged
                AuthenticationResult ret = passport.CheckDatagroupHash((int)DataGroup.DG1);
                if (ret == AuthenticationResult.Valid)
                {
                    Console.WriteLine("DG1 hash is OK");
                }
                else if (ret == AuthenticationResult.Invalid)
                {
                    Console.WriteLine("DG1 hash is NOT OK");
                }

                // Retrieve image if available
                BiometricImage image = passport.GetImages((int)FeatureGroup.FaceBiometrics)[0];
                if (image != null)
                {
                    Console.WriteLine("Facial image on chip:");
                    Console.WriteLine("Format: {0} / Subtype: {1}", image.Format, image.Subtype);

                    // Convert image to PNG
                    image = Framework.Instance.ConvertImage(image, ImageFormat.Png);

                    // Store image in the temp folder
                    image.Image.Save(Path.Combine(Path.GetTempPath(), "chipImage.png"));
                    // Writes to the same temp file name as the other flows, replacing any earlier
                    // image.
                    Console.WriteLine("Stored as '{0}'{1}", Path.Combine(Path.GetTempPath(), "chipImage.png"), Environment.NewLine);
                }

                // Check hash of datagroup 2 to make sure image is not forged
                ret = passport.CheckDatagroupHash((int)DataGroup.DG2);
                if (ret == AuthenticationResult.Valid)
                {
                    Console.WriteLine("DG2 hash is OK");
                }
                else if (ret == AuthenticationResult.Invalid)
                {
                    Console.WriteLine("DG2 hash is NOT OK");
                }
                Console.WriteLine(Environment.NewLine);

                // Check if datagroup 11 is available
                if (hasDataGroup(iDatagroups, (int)DataGroup.DG11))
                {
                    // Read personal details
                    PersonalDetails personalDetails = passport.GetPersonalDetails();

                    // Print personal details
                    if (personalDetails != null)
                    {
                        Console.WriteLine("Personal Details:");

                        Console.WriteLine("DocNumber=" + (personalDetails.DocNumber ?? string.Empty));
                        Console.WriteLine("FullName=" + (personalDetails.FullName ?? string.Empty));
                        Console.WriteLine("OtherNames=" + ((personalDetails.OtherNames != null) && (personalDetails.OtherNames.Length > 0) ? string.Join(", ", personalDetails.OtherNames) : string.Empty));
                        Console.WriteLine("PermanentAddress=" + (personalDetails.PermanentAddress ?? string.Empty));
                        Console.WriteLine("PersonalNumber=" + (personalDetails.PersonalNumber ?? string.Empty));
                        Console.WriteLine("PersonalSummary=" + (personalDetails.PersonalSummary ?? string.Empty));
                        Console.WriteLine("PlaceOfBirth=" + (personalDetails.PlaceOfBirth ?? string.Empty));
                        Console.WriteLine("Profession=" + (personalDetails.Profession ?? string.Empty));
                        Console.WriteLine("TDNumbers=" + (personalDetails.TDNumbers ?? string.Empty));
                        Console.WriteLine("TelephoneNumber=" + (personalDetails.TelephoneNumber ?? string.Empty));
                        Console.WriteLine("Title=" + (personalDetails.Title ?? string.Empty));
                    }

                    // Check hash of datagroup 11 to make sure personal details are not forged
                    ret = passport.CheckDatagroupHash((int)DataGroup.DG11);
                    // As in the BAC flow, only the Valid and Invalid results produce a line.
                    if (ret == AuthenticationResult.Valid)
                    {
                        Console.WriteLine("DG11 hash is OK");
                    }
                    else if (ret == AuthenticationResult.Invalid)
                    {
                        Console.WriteLine("DG11 hash is NOT OK");
                    }
                }
                else
                {
                    Console.WriteLine("DG11 not available");
                }
                Console.WriteLine(Environment.NewLine);

                // Check if datagroup 12 is available
                if (hasDataGroup(iDatagroups, (int)DataGroup.DG12))
                {
                    // Read document details
                    DocumentDetails documentDetails = passport.GetDocumentDetails();

                    // Print document details
                    if (documentDetails != null)
                    {
                        Console.WriteLine("Document Details:");

                        Console.WriteLine("DateOfIssue=" + (documentDetails.DateOfIssue ?? string.Empty));
                        Console.WriteLine("Endorsements=" + (documentDetails.Endorsements ?? string.Empty));
                        Console.WriteLine("IssuingAuthority=" + (documentDetails.IssuingAuthority ?? string.Empty));
                        Console.WriteLine("PersonalizationTime=" + (documentDetails.PersonalizationTime ?? string.Empty));
                        Console.WriteLine("SerialNumberOfPersonalizationSystem=" + (documentDetails.SerialNumberOfPersonalizationSystem ?? string.Empty));
                        Console.WriteLine("TaxExitRequirements=" + (documentDetails.TaxExitRequirements ?? string.Empty));
                    }

                    // Check hash of datagroup 12 to make sure document details are not forged
                    ret = passport.CheckDatagroupHash((int)DataGroup.DG12);
                    if (ret == AuthenticationResult.Valid)
                    {
                        Console.WriteLine("DG12 hash is OK");
                    }
                    else if (ret == AuthenticationResult.Invalid)
                    {
                        Console.WriteLine("DG12 hash is NOT OK");
                    }
                }
                else
                {
                    Console.WriteLine("DG12 not available");
                }
                Console.WriteLine(Environment.NewLine);
            }
            finally
            {
                // Release passport object to free resources
                if (passport != null)
                    passport.Release(DisconnectMode.ResetCard);
            }
        }

        /// <summary>
        /// Authenticates with BAP and lists data groups from the IDL application's EF.COM, then
        /// saves only the face image. This flow reads no SOD, checks no hashes and prints no
        /// details.
        /// </summary>
        private static void readEUIDL()
        {
            // Check if an active reader is selected
            if (s_activeReader == "")
                selectReaderRefreshReaderList();

            // The licence is opened through the same GetPassport call and Passport type as the
            // passport flows.
            Passport passport = Framework.Instance.GetPassport(s_activeReader, ShareMode.Shared);
            try
            {
                // Check passport
                if (passport == null)
                {
                    Console.WriteLine("Error! Passport is null");
                    return;
                }

                Console.WriteLine("Enter MRZ of passport...");
                string sMRZ = Console.ReadLine();
                Console.WriteLine("");

                // Initialize / authenticate
                passport.Initialize(ShareMode.Shared);
                // BAP takes the typed MRZ as its secret. The last argument is true here, where
                // both passport flows pass false.
                passport.Authenticate(AuthenticationType.BAP, sMRZ, SecretType.MRZ, true);

                // Get datagroups from passport application
                int[] iDatagroups = passport.GetDatagroups(FileType.ComIdl);

                // Print datagroup list
                Console.WriteLine("Available datagroups:");
                // The data groups come from the IDL application's COM file. The list is only
                // printed and does not decide what gets read.
                for (int i = 0; i < iDatagroups.Length; i++)
                {
                    Console.Write("{0}{1}", iDatagroups[i], (i == iDatagroups.Length - 1 ? Environment.NewLine + Environment.NewLine : ","));
                }

                // Retrieve eu image
                BiometricImage EUImage = passport.GetIDLImages((int)FeatureGroupNationalDD.FaceBiometricsEU)[0];
                // The face image comes from GetIDLImages with the EU face feature group instead of
                // GetImages. It then goes through the same PNG conversion and fixed temp path as
                // in the passport flows.
                if (EUImage != null)
                {
                    Console.WriteLine("Facial image on chip:");
                    Console.WriteLine("Format: {0} / Subtype: {1}", EUImage.Format, EUImage.Subtype);

                    // Convert image to PNG
                    EUImage = Framework.Instance.ConvertImage(EUImage, ImageFormat.Png);

                    // Store image in the temp folder
                    EUImage.Image.Save(Path.Combine(Path.GetTempPath(), "chipImage.png"));
                    Console.WriteLine("Stored as '{0}'{1}", Path.Combine(Path.GetTempPath(), "chipImage.png"), Environment.NewLine);
                }
            }
            finally
            {
                // Release passport object to free resources
                if (passport != null)
                    passport.Release(DisconnectMode.ResetCard);
            }
        }

        /// <summary>
        /// Linear scan that returns true at the first element equal to datagroup, and false for an
        /// empty array. For ({1, 2, 11}, 11) it compares 1 and 2, sets found at 11 and stops.
        /// </summary>
        private static bool hasDataGroup(int[] datagroups, int datagroup)
        {
            bool found = false;
            foreach (int dg in datagroups)
            {
                // found is overwritten on each pass, so the break right after a match is what
                // keeps later elements from resetting a true result.
                found = (dg == datagroup);
                if (found)
                    break;
            }
            return found;
        }

        /// <summary>
        /// Flips the antenna through the framework for the active reader, prompting for a reader
        /// first when none is chosen. s_antennaActive changes only after the framework call
        /// returns. If ActivateAntenna or DeactivateAntenna throws, the flag and menu label keep
        /// their old value and the exception reaches showMenu.
        /// </summary>
        private static bool SwitchAntenna()
        {
            // Check if an active reader is selected
            if (s_activeReader == "")
                selectReaderRefreshReaderList();

            if (s_antennaActive == true)
            {
                Framework.Instance.DeactivateAntenna(s_activeReader);
                s_antennaActive = false;
                Console.WriteLine("Antenna deactivated...");
            }
            else
            {
                Framework.Instance.ActivateAntenna(s_activeReader);
                s_antennaActive = true;
                Console.WriteLine("Antenna activated...");
            }
            return true;
        }
    }
}
