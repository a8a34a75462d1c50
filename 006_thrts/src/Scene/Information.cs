/*
 * Downloads a notice text in the background and publishes it through static fields.
 * StartGettingInformation clears HasInformation and starts a thread that creates a WebClient and
 * begins an asynchronous string download. When the download finishes without cancellation or
 * error, the completion handler stores the text and then raises HasInformation. Callers should
 * check the flag before reading InformationText.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;

namespace thrts.Scene
{
    class Information
    {
        public static string InformationAddress = thrts.Network.ServerAddress.Resolve("http://product-info.example/InformationProduct.txt");
        public static string InformationText = String.Empty;

        private static WebClient versionClient = null;
        private static Thread gettingInformationThread = null;

        public static bool HasInformation { get; set; }
        public static void StartGettingInformation()
        {
            HasInformation = false;
            Information.gettingInformationThread = new Thread(GettingInformation);
            Information.gettingInformationThread.Start();
        }

        public static void EndGettingInformation()
        {
            // A null client means no download has been set up yet, so there is nothing to wait
            // for.
            if (Information.versionClient == null)
            {
                //何もしない
                return;
            }
            // Waits at most 10 ms. The worker thread only starts the asynchronous download, so the
            // text may still arrive afterwards.
            Information.gettingInformationThread.Join(10);
        }

        private static void GettingInformation()
        {
            Information.versionClient = new WebClient();

            Information.versionClient.DownloadStringCompleted += (sender, e) =>
            {
                ((WebClient)sender).Dispose();
                if (e.Cancelled == true)
                {
                    //何もしない
                    return;
                }
                else if (e.Error != null)
                {
                    //何もしない
                    return;
                }

                //ネットから取得したお知らせを格納する
                Information.InformationText = e.Result;
                // Only a successful download reaches this point. Cancelled or failed downloads
                // leave the flag false.
                Information.HasInformation = true;
            };
            Information.versionClient.DownloadStringAsync(new Uri(Information.InformationAddress));
        }
    }
}
