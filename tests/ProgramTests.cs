using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

namespace CornJob.Tests {
    // Main's threads write to the process-wide Console.Out, so these tests stay in one class,
    // which xunit runs one test at a time.
    public class ProgramTests : IDisposable {
        readonly StringWriter output = new StringWriter();
        readonly TextWriter screen;
        readonly HttpListener listener = new HttpListener();
        readonly string url;
        volatile bool stopped;

        public ProgramTests() {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            screen = TextWriter.Synchronized(output);
            Console.SetOut(screen);
        }

        // Answers each path with its reply and any other path with 404, until the test ends.
        void Serve(Dictionary<string, string> replies) {
            new Thread(delegate () {
                while(true) {
                    HttpListenerContext context = listener.GetContext();
                    string reply;
                    lock(replies) replies.TryGetValue(context.Request.Url.AbsolutePath, out reply);
                    if(stopped) {
                        break;
                    } else if(reply != null) {
                        byte[] body = System.Text.Encoding.UTF8.GetBytes(reply);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    } else {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        // Runs the program's own entry point with these config rows, from a temp folder.
        void Start(params string[] rows) {
            string dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllLines(Path.Combine(dir, "CornJob Config.txt"), rows);
            Directory.SetCurrentDirectory(dir);
            new Thread(delegate () {
                try {
                    typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
                } catch(TargetInvocationException) {
                    // Console.ReadKey has no console to read from here.
                }
            }) { IsBackground = true }.Start();
        }

        string Screen() {
            lock(screen) return output.ToString();
        }

        bool Shows(string text) {
            return SpinWait.SpinUntil(() => Screen().Contains(text), 10000);
        }

        public void Dispose() {
            // Main's threads poll until the process ends. The listener stays open and answers
            // no more, so each one waits on its request and writes nothing into the next test.
            stopped = true;
            Thread.Sleep(500);
        }

        [Fact]
        public void StartListsTheRowsAndEachThreadBringsBackItsReply() {
            Serve(new Dictionary<string, string> { ["/a"] = "reply a", ["/b"] = "reply b" });
            Start("50 " + url + "a", "70 " + url + "b");

            Assert.True(Shows("Service Runing :)\n\n\t " + url + "a Every 50 Ms\n\t " + url + "b Every 70 Ms\n"));
            Assert.True(Shows("\treply a\n"));
            Assert.True(Shows("\treply b\n"));
        }

        [Fact]
        public void PollMarksOnlyTheAnsweringRowAndCutsALongReplyAt80() {
            string reply = new string('x', 80) + "tail";
            Serve(new Dictionary<string, string> { ["/a"] = reply, ["/b"] = "short" });
            Start("50 " + url + "a", "60 " + url + "b");

            Assert.True(Shows("Recived  " + url + "a Every 50 Ms\n\t " + url + "b Every 60 Ms\n\n\t" + new string('x', 80) + "...\n"));
            Assert.True(Shows("\t " + url + "a Every 50 Ms\nRecived  " + url + "b Every 60 Ms\n\n\tshort\n"));
            Assert.DoesNotContain("tail", Screen());
        }

        [Fact]
        public void FailurePrintsAnErrorAndTheRowIsPolledAgain() {
            Dictionary<string, string> replies = new Dictionary<string, string> { ["/a"] = "reply a" };
            Serve(replies);
            Start("50 " + url + "a", "50 " + url + "b");

            Assert.True(Shows("Erorr(dont get data)"));
            lock(replies) replies["/b"] = "reply b";
            Assert.True(Shows("\t " + url + "a Every 50 Ms\nRecived  " + url + "b Every 50 Ms\n\n\treply b\n"));
        }
    }
}
