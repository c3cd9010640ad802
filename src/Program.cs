/*
 * Reads a config file in which each line pairs a millisecond interval with a URL, then starts one
 * background thread per entry, for up to 21 entries. Each thread repeatedly waits its interval,
 * downloads the URL as a string and redraws the console. The redrawn console shows every
 * configured entry, marks the one that just answered, and prints the start of its response. The
 * URL and interval lists are filled once, before any thread starts, and after that every thread
 * only reads them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace CornJob {
    class Program {

        static void Main(string[] args) {
            List<int> Times = new List<int>();
            List<string> Urls = new List<string>();
            Console.WriteLine("Service Runing :)");
            Console.WriteLine();
            foreach(string line in System.IO.File.ReadAllLines("CornJob Config.txt")) {
                int time = int.Parse(line.Substring(0, line.IndexOf(" ")));
                Times.Add(time);
                string url = line.Substring(line.LastIndexOf(" "), line.Length - line.LastIndexOf(" "));
                Urls.Add(url);
                Console.WriteLine("\t"+ url + " Every " + time + " Ms");
            }
            // Each block passes literal indices, so every thread gets its own fixed entry. Both
            // lists are indexed the same way because entries were added in pairs.
            if(Urls.Count>0) {
                new Thread(delegate () {
                    sendRequest(0, Urls[0], Times[0], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 1) {
                new Thread(delegate () {
                    sendRequest(1, Urls[1], Times[1], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 2) {
                new Thread(delegate () {
                    sendRequest(2, Urls[2], Times[2], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 3) {
                new Thread(delegate () {
                    sendRequest(3, Urls[3], Times[3], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 4) {
                new Thread(delegate () {
                    sendRequest(4, Urls[4], Times[4], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 5) {
                new Thread(delegate () {
                    sendRequest(5, Urls[5], Times[5], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 6) {
                new Thread(delegate () {
                    sendRequest(6, Urls[6], Times[6], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 7) {
                new Thread(delegate () {
                    sendRequest(7, Urls[7], Times[7], Urls, Times);
                }).Start();
            }
            if(Urls.Count>8) {
                new Thread(delegate () {
                    sendRequest(8, Urls[8], Times[8], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 9) {
                new Thread(delegate () {
                    sendRequest(9, Urls[9], Times[9], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 10) {
                new Thread(delegate () {
                    sendRequest(10, Urls[10], Times[10], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 11) {
                new Thread(delegate () {
                    sendRequest(11, Urls[11], Times[11], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 12) {
                new Thread(delegate () {
                    sendRequest(12, Urls[12], Times[12], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 13) {
                new Thread(delegate () {
                    sendRequest(13, Urls[13], Times[13], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 14) {
                new Thread(delegate () {
                    sendRequest(14, Urls[14], Times[14], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 15) {
                new Thread(delegate () {
                    sendRequest(15, Urls[15], Times[15], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 16) {
                new Thread(delegate () {
                    sendRequest(16, Urls[16], Times[16], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 17) {
                new Thread(delegate () {
                    sendRequest(17, Urls[17], Times[17], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 18) {
                new Thread(delegate () {
                    sendRequest(18, Urls[18], Times[18], Urls, Times);
                }).Start();
            }
            if(Urls.Count > 19) {
                new Thread(delegate () {
                    sendRequest(19, Urls[19], Times[19], Urls, Times);
                }).Start();
            }
            // The blocks stop at index 20. A config with more than 21 lines lists the extra
            // entries on screen, but nothing polls them.
            if(Urls.Count > 20) {
                new Thread(delegate () {
                    sendRequest(20, Urls[20], Times[20], Urls, Times);
                }).Start();
            }
            // The polling threads are foreground threads, so after a key press Main returns but
            // the process keeps running.
            Console.ReadKey();
        }

        public static void sendRequest(int i, string url, int time, List<string> Urls, List<int> Times) {
            // A single client is reused for every request on this thread.
            WebClient client = new WebClient();
            while(true) {
                try {
                    // The wait comes before the request, so the first call happens one full
                    // interval after start, and a failed call is tried again one interval later.
                    Thread.Sleep(time);
                    string response = client.DownloadString(url);
                    PrintRequest(i, response, Urls, Times);
                } catch {
                    Console.WriteLine("Erorr(dont get data)");
                }
            }
        }

        public static void PrintRequest(int i, string Response, List<string> Urls, List<int> Times) {
            // Clearing and reprinting everything on each response means only the most recent
            // response stays visible.
            Console.Clear();
            Console.WriteLine("Service Runing :)");
            Console.WriteLine();
            for(int j = 0; j < Urls.Count; j++) {
                // Marks the entry whose thread produced this response, identified by its index i.
                if(i == j) {
                    Console.WriteLine("Recived " + Urls[j] + " Every " + Times[j] + " Ms");
                }else {
                    Console.WriteLine("\t" + Urls[j] + " Every " + Times[j] + " Ms");
                }
            }
            Console.WriteLine();
            // Long responses are cut. A 200-character body prints its first 80 characters followed
            // by "...", and a body of 80 characters or fewer prints whole.
            if(Response.Length>80) {
                Console.WriteLine("\t" + Response.Substring(0, 80) + "...");
            }else {
                Console.WriteLine("\t" + Response);
            }
        }
    }
}
