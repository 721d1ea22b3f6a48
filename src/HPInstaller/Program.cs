/*
 * Wraps a configured installer program and passes on its result as an exit code. Main reads every
 * setting from appSettings into the static fields, optionally runs a pre-launch program from the
 * startup folder, deletes a file, then starts the installer and waits for it to finish. The
 * installer's exit code is written to the console and mapped to 0 when it matches successCode
 * (after an optional post-launch program), 1602 when it matches cancelCode, and 259 otherwise or
 * when anything throws. The helper methods read the static fields, so they depend on Main having
 * filled them first.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms ;
using System.IO;

namespace HPInstaller
{
   
    class Program
    {
        /// <summary>
        /// Settings filled from appSettings at the start of Main; the pre- and post-launch program
        /// names are joined to the startup folder, while AppName is used as given.
        /// </summary>
        static string AppName;
        static string silentArgs;
        static string normalArgs;
        static int cancelCode;
        static int successCode;
        static string launchApp;
        static string launchAppArgs;
        static string preLaunchApp;
        static string preLaunchAppArgs;

       

        [STAThread]
        static int Main(string[] Args )
        {
            bool silentMode;
            string args;
           
            int exitcode ;
            
            
            // A missing appSettings key yields null, so its ToString throws and the catch below
            // returns 259.
            try
            {
                
                //read the values from config file
                AppName = ConfigurationManager.AppSettings["appName"].ToString();
                silentArgs = ConfigurationManager.AppSettings["silentArgs"].ToString();
                normalArgs = ConfigurationManager.AppSettings["normalArgs"].ToString();
                // Convert.ToInt32 throws on non-numeric text, which also ends in 259.
                cancelCode = Convert.ToInt32(ConfigurationManager.AppSettings ["cancelCode"].ToString());
                successCode = Convert .ToInt32 (ConfigurationManager.AppSettings["successCode"].ToString());
                launchAppArgs = ConfigurationManager.AppSettings["runOnSuccessAppArgs"].ToString() ;
                launchApp = ConfigurationManager.AppSettings["runOnSuccessApp"].ToString();
                preLaunchApp = ConfigurationManager.AppSettings["preLaunchApp"].ToString();
                preLaunchAppArgs = ConfigurationManager.AppSettings["preLaunchAppArgs"].ToString();

                silentMode = false;
                 args = "";

                if(Args.Length > 0 )
                {
                    // Only the first argument is checked, case-insensitively; any other argument
                    // is ignored.
                    if(Args[0].ToLower () == "/s" || Args[0].ToLower()=="-s" ) //silent mode
                    {
                        silentMode = true ;
                    }
                }

                //invoke the preLaunchApp 
                
                if(preLaunchApp != "" )
                {
                    // Blocks until the pre-launch program exits; its exit code is ignored, but a
                    // failure to start reaches Main's catch.
                    preLaunchApplication();
                }


                //system cleanup
                deleteExisting();

                ProcessStartInfo psi = new ProcessStartInfo();
                Process p = new Process();

                psi.FileName = AppName;
                // The installer runs with the executable's own folder as its working directory.
                psi.WorkingDirectory = Application.StartupPath;
                psi.CreateNoWindow = true;
                p.StartInfo = psi;

               
                if(silentMode )
                {
                   // args is either silentArgs or empty, so appended normalArgs always follow a
                   // separating space.
                   args = silentArgs ;
                }
               
                
                //append the args from config file
                if(normalArgs!=null && normalArgs .Length >0 )
                {
                    // For an "/l" log option, the text after the first word is cut back to its
                    // folder. For example, "/l*v C:\logs\setup.log" leaves " C:\logs\". The option
                    // is appended only if Directory.Exists accepts that text; otherwise normalArgs
                    // are dropped entirely.
                    if(normalArgs.ToLower().StartsWith("/l"))
                    {
                        string[] strArgs;

                        strArgs = normalArgs.Split(' ');
                        
                        string strLogPath = normalArgs.Replace(strArgs[0], "");
                        string[] strLogPathParts = strLogPath.Split('\\');
                        strLogPath = strLogPath.Replace(strLogPathParts[strLogPathParts.Length - 1] ,"" );

                       
                       

                        if (Directory.Exists(strLogPath))
                        {
                                args = args + " " + normalArgs;
                        }
                    }
                    else
                    {
                        args = args + " " + normalArgs;
                    }
                }
                
               // psi is the same object as p.StartInfo, so setting Arguments here still takes
               // effect.
               psi.Arguments =args;

                p.Start(); //start the installer process
                
                p.WaitForExit();

                exitcode = p.ExitCode;  
                Console.Write( exitcode.ToString());

                // Success is tested before cancel, so if both configured codes are equal, success
                // wins.
                if(exitcode == successCode ) 
                {
                    //do we  have to launch an application
                    if(launchApp !="" )
                    {
                        postLaunchApplication();
                    }
                    return 0 ; // success

                }
                else if (exitcode == cancelCode )
                {
                    return 1602 ; //user cancelled
                }
                else
                {
                    return 259 ; //custom exitcode
                }
                
            }
            catch(Exception ee )
            {
                // Errors from config reading, process start or either helper are written out and
                // reported with the same 259 as an unrecognised installer code.
                Console.Write(ee.Message + ee.Source + ee.StackTrace);
                return 259;
            }
            
        }

        /// <summary>
        /// Runs preLaunchApp from the startup folder with its configured arguments, without a
        /// window, and waits for it to exit.
        /// </summary>
        static void preLaunchApplication ()
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                Process p = new Process();
                p.StartInfo = psi; 

                psi.FileName = Application.StartupPath + "\\" +preLaunchApp;
                psi.Arguments = preLaunchAppArgs;
                psi.CreateNoWindow = true;
                p.Start(); //start the pre-launch process
                p.WaitForExit();
                    
            }
            catch(Exception ee)
            {
                throw ee;
            }
            
        }

        /// <summary>
        /// Runs only after a successful install; an exception here makes Main return 259 even
        /// though the installer succeeded.
        /// </summary>
        static void postLaunchApplication ()
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                Process p = new Process();
                p.StartInfo = psi; 

                psi.FileName = Application.StartupPath + "\\" +launchApp;
                psi.Arguments = launchAppArgs;
                psi.CreateNoWindow = true;
                p.Start(); //start the post-launch process
                p.WaitForExit();
                    
            }
            catch(Exception ee)
            {
                throw ee;
            }
            
        }

        /// <summary>
        /// Deletes the file at the current directory text joined directly to AppName, with no
        /// separator added; any error is swallowed so cleanup never stops the install.
        /// </summary>
        static void deleteExisting()
        {
            try
            {
                if(File.Exists(Environment.CurrentDirectory  + AppName)) 
                {
                File.Delete(Environment.CurrentDirectory  + AppName) ;
                 }
             }
            catch
            {
            }
        }
       
    }
}
