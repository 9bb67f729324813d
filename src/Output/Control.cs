/*
 * Runs the bulk-load tool. It parses the arguments, then either prints help, reports a parameter
 * error, prints an encrypted value, or performs the run. A run reads the configuration through
 * Configuration, then a Grid built from it reads and writes the data, with progress sent to a log
 * file, the console, or both, depending on the logfile and verbose options. Every exit returns
 * ProgramReturnCode.ReturnCode, and each failure path sets ProgramReturnCode.Error first to choose
 * the code.
 */
using System;
using System.IO;

using VELLERO.CommunicationGrid.xdb.Data;
using VELLERO.CommunicationGrid.xdb.Logic;
using VELLERO.CommunicationGrid.Share.Output;
using VELLERO.CommunicationGrid.Share.Logic;

namespace VELLERO.CommunicationGrid.xdb.Output {
	
	class Control {
        static int Main(string[] args){
            TextWriter stderr = Console.Error;
            Command cmd;
            Logfile lf;
            Message msg;
            Encryption encrypt;
            int i;
            Configuration conf;
            Grid grid;
            
            try {
                cmd = new Command(args);
                
                lf = new Logfile(cmd.Logfile);
                
                msg = new Message();
                
                // Help takes priority over everything, including parameter errors, and is also
                // shown when no arguments are given. No error is set here, so the return code is
                // whatever ProgramReturnCode already held.
                if (cmd.IsHelp || args.Length == 0) {              // nothing to do if the help is called: program stops
                    Console.WriteLine(cmd.HelpText);
                    return ProgramReturnCode.ReturnCode;
                }
                
                if (cmd.IsError) {                                 // a parameter error occured
                    ProgramReturnCode.Error = ProgramReturnCode.program_return_codes_enum.PARAMETER_ERROR;
                    stderr.WriteLine(cmd.ErrorText);               // we display the error
                    return ProgramReturnCode.ReturnCode;           // program stops
                }
                
                // Encrypt mode prints the result of Encryption.Encrypt and exits without reading
                // any configuration. The user and password attributes that Configuration later
                // passes to Decrypt are values of this kind.
                if (cmd.IsEncrypt) {                               // method option
                    encrypt = new Encryption();
                    
                    Console.WriteLine(encrypt.Encrypt(cmd.EncryptText));
                    return ProgramReturnCode.ReturnCode;
                }
                
                if (cmd.IsLogfile) {
                    lf.LogToFile(string.Format(msg.StartOfProgram, cmd.AssemblyNameVersion), Logfile.logtype_enum.NOTICE);
                }
                
                if (cmd.IsVerbose) {
                    Console.WriteLine("\n" + cmd.AssemblyName + " v" + cmd.AssemblyVersion);
                    Console.WriteLine(cmd.AssemblyCopyright + "\n");
                    
                    Console.WriteLine(string.Format(msg.StartOfProgram, cmd.AssemblyNameVersion));
                }
                
                if (cmd.IsLogfile || cmd.IsVerbose) {
                    if (cmd.IsParameter()) {              // there are parameters
                        // Parameters are indexed from 1 to ParameterCount inclusive.
                        for (i = 1; i <= cmd.ParameterCount;i++) {
                            if (cmd.IsLogfile) {
                                lf.LogToFile(string.Format(msg.ListParameter,cmd.Parameter(i),cmd.Value(i)), Logfile.logtype_enum.NOTICE);
                            }
                            if (cmd.IsVerbose) {
                                Console.WriteLine(string.Format(msg.ListParameter, cmd.Parameter(i), cmd.Value(i)));
                            }
                        }
                    }
                }
                
                conf = new Configuration(cmd);

                // This message is written before conf.IsError is checked, so on a configuration
                // error the table and input it shows may be empty.
                if (cmd.IsLogfile) {
                    lf.LogToFile(string.Format(msg.Bulkloading, conf.Table, conf.Input), Logfile.logtype_enum.NOTICE);
                }
                if (cmd.IsVerbose) {
                    Console.WriteLine(string.Format(msg.Bulkloading, conf.Table, conf.Input));
                }

                // Configuration errors always go to stderr, whereas grid errors below reach stderr
                // only in verbose mode.
                if (conf.IsError) {                               // a parameter error occured
                    ProgramReturnCode.Error = ProgramReturnCode.program_return_codes_enum.PARAMETER_ERROR;
                    stderr.WriteLine(conf.ErrorText);
                    if (cmd.IsLogfile) {
                        lf.LogToFile(conf.ErrorText, Logfile.logtype_enum.ERROR);
                    }
                    return ProgramReturnCode.ReturnCode;           // program stops
                }

                grid = new Grid(conf);
                
                if (cmd.IsLogfile) {
                    lf.LogToFile(msg.ReadGrid, Logfile.logtype_enum.NOTICE);
                }
                if (cmd.IsVerbose) {
                    Console.WriteLine(msg.ReadGrid);
                }
                
                // A false Read separates "no data" (NO_RECORD) from other failures (INIT_ERROR).
                // Write is called only after a successful Read, and its outcome is not checked
                // here, so only an exception from it changes the result.
                if (grid.Read()) {
                    if (cmd.IsLogfile) {
                        lf.LogToFile(msg.WriteGrid, Logfile.logtype_enum.NOTICE);
                    }
                    if (cmd.IsVerbose) {
                        Console.WriteLine(msg.WriteGrid);
                    }
                    grid.Write();
                } else {
                    if (grid.IsEmpty) {
                        ProgramReturnCode.Error = ProgramReturnCode.program_return_codes_enum.NO_RECORD;
                    } else {
                        ProgramReturnCode.Error = ProgramReturnCode.program_return_codes_enum.INIT_ERROR;
                    }
                    
                    if (cmd.IsLogfile) {
                        lf.LogToFile(grid.ErrorText, Logfile.logtype_enum.ERROR);
                    }
                    if (cmd.IsVerbose) {
                        stderr.WriteLine(grid.ErrorText);
                    }
                    return ProgramReturnCode.ReturnCode;
                }

                if (cmd.IsLogfile) {
                    lf.LogToFile(string.Format(msg.EndOfProgram, cmd.AssemblyNameVersion), Logfile.logtype_enum.NOTICE);
                }
                
                if (cmd.IsVerbose) {
                    Console.WriteLine(string.Format(msg.EndOfProgram, cmd.AssemblyNameVersion));
                }
                
            } catch (Exception e) {
                // Under C# rules the locals from the try block are not definitely assigned here,
                // and the failure may have come from Command or Logfile themselves. Both are
                // therefore rebuilt from args inside a nested try that swallows its own failures,
                // and PROGRAM_ERROR is set whether or not the message could be reported.
                try {
                    cmd = new Command(args);
                    lf = new Logfile(cmd.Logfile);
                    if (cmd.IsVerbose) {
                        stderr.WriteLine(e.Message);
                    }
                        
                    if (cmd.IsLogfile) {
                        lf.LogToFile(e.Message, Logfile.logtype_enum.ERROR);
                    }
                }
                catch {
                        // no output if error occurred itself!                    
                }
            
                ProgramReturnCode.Error = ProgramReturnCode.program_return_codes_enum.PROGRAM_ERROR;
                return ProgramReturnCode.ReturnCode;
            }
            
            return ProgramReturnCode.ReturnCode;
        }
    }
}
