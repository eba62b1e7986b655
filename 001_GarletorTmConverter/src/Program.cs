/*
 * Command-line entry point that converts between TMX and sdltm through an installed Studio and
 * reports the outcome as an exit code. It strips an optional "*debug*" marker, picks the log file
 * and probes Studio versions from newest to oldest. It then validates the mode, Studio presence
 * and source file before dispatching to the writer (ToSdltm) or the reader (FromSdltm). Exit codes
 * are 0 for success, the Studio version for FoundStudioVersion, and negative values -1 to -6 or
 * -10 for each failure.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GarletorTmConverter
{
    internal class Program
    {
        private static int Main(string[] argsArray)
        {
            // Logging stays off until a debug marker is found.
            Log._debug = false;

            List<string> args = new List<string>(argsArray);

            string logfilename = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            logfilename += @"\GARLETOR OpenExchange\GlossaryConverter\StudioLog.txt";

            // Log.Init runs while _debug is still false, so it only stores the default path;
            // logging starts with the next line.
            if ((args.Count > 0) && (args[0] == "*debug*"))
            {
                Log.Init(logfilename);
                Log._debug = true;
                var argsDump = string.Join(", ", args);
                Log.Info($"{args.Count} Incoming arguments: {argsDump}");
                // we only allow up to 7 arguments : mode,filename,tmname,SourceCulture,targetCulture,taken=0,LogFilePath
                if (args.Count > 7)
                {
                    Log.Error("Too many arguments: " + string.Join(", ", args));
                    return -10; // error code
                }
            }

            try
            {
                if (args.Count > 0)
                {
                    // Removing the marker makes args[0] the mode in every later check.
                    if (args[0] == "*debug*")
                    { 
                        Log._debug = true;
                        args.RemoveAt(0);
                    }
                    else
                        Log._debug = false;
                }

                // no parameters means we need to check for Studio 
                if (args.Count == 0)
                    args = new List<string>() { "FoundStudioVersion" };
                else
                {
                    // Handles the marker glued to the mode, e.g. "*debug*ToSdltm" loses its 7
                    // leading characters and becomes "ToSdltm".
                    if (args[0].StartsWith("*debug*"))
                    {
                        Log._debug = true;
                        args[0] = args[0].Substring(7);
                    }

                    // FoundStudioVersion takes an optional log path in args[1]. Every other mode
                    // must have its log path in args[3]; with fewer than four arguments the
                    // indexing throws and Main returns -4.
                    if (args[0] == "FoundStudioVersion")
                    {
                        if (args.Count > 1)
                            Log.Init(args[1]);
                        else
                            Log.Init(logfilename);
                    }
                    else
                        Log.Init(args[3]);
                }

                // Probes from newest to oldest and stops at the first version found, so only one
                // AssemblyResolve handler is registered.
                StudioConnector.SetupHandler(2024);
                if (StudioConnector.FoundStudioVersion < 0)
                    StudioConnector.SetupHandler(20222);
                if (StudioConnector.FoundStudioVersion < 0)
                    StudioConnector.SetupHandler(2022);
                if (StudioConnector.FoundStudioVersion < 0)
                    StudioConnector.SetupHandler(2021);
                if (StudioConnector.FoundStudioVersion < 0)
                    StudioConnector.SetupHandler(2019);
                if (StudioConnector.FoundStudioVersion < 0)
                    StudioConnector.SetupHandler(2017);

                var filteredArgsDump = string.Join(", ", args);
                Log.Info($"{args.Count} Filtered arguments: {filteredArgsDump}");

                // Runs before the Studio check, so an unknown mode yields -3 even without Studio,
                // and FoundStudioVersion returns -1 when nothing was found.
                switch (args[0])
                {
                    case "ToSdltm":break;
                    case "FromSdltm":break;
                    case "FoundStudioVersion": return StudioConnector.FoundStudioVersion;
                    default:
                        Log.Error("Invalid mode " + args[0] + " connecting to Studio");
                        return -3;
                }

                if (StudioConnector.FoundStudioVersion < 0)
                {
                    Log.Error("Cannot find Studio Installation");
                    return -2;
                }

                // args[1] is the input file for both conversion modes: the TMX for ToSdltm and the
                // sdltm for FromSdltm.
                if (!File.Exists(args[1]))
                {
                    Log.Error("Cannot find source file " + args[1]);
                    return -1;
                }

                switch (args[0])
                {
                    case "ToSdltm":
                        return HandleToSdltm(args);

                    case "FromSdltm":
                        return HandleFromSdltm(args);
                }

                return 0;
            }
            catch (Exception ex)
            {
                // Any exception, including one from indexing missing arguments, ends as -4.
                Log.Exception("Error connecting to Studio", ex);
                return -4;
            }
        }

        /// <summary>
        /// ToSdltm TmxFilePath SdltmFilePath SourceCulture TargetCulture
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static int HandleToSdltm(List<string> args)
        {
            // Expects mode, TMX path, sdltm path, log path, source culture and target culture. The
            // log path (args[3]) was already used by Log.Init and is not passed on.
            if (args.Count != 6)
            {
                Log.Error("To sdltm: Wrong command line parameters connecting to Studio");
                return -5;
            }

            var writer = new GarletorTmConvertWriter();
            Log.Info("writer.CreateFileBasedTm(" + args[1] + args[2] + args[4] +args[5]);
            writer.CreateFileBasedTm(args[1], args[2], args[4], args[5]);
            return 0;
        }


        /// <summary>
        /// FromSdltm SdltmFilePath TmxFilePath
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static int HandleFromSdltm(List<string> args)
        {
            // Expects mode, sdltm path, TMX path and log path; the log path was already consumed
            // by Log.Init.
            if (args.Count != 4)
            {
                Log.Error("From sdltm: Wrong command line parameters connecting to Studio");
                return -6;
            }

            var reader = new GarletorTmConvertReader();
            reader.CreateTmxTm(args[1], args[2]);
            return 0;
        }
    }
}
