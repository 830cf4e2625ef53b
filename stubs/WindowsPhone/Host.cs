// Stand-in for the Windows Phone platform: the one hook through which everything the phone would
// show to the user passes (message boxes, toasts, prompts, tasks, navigation). The host prints each
// as one line; an answer comes from the host's typed input or from a test.
using System;
using System.Collections.Generic;

namespace WindowsPhone
{
    public static class Host
    {
        private static readonly object Sync = new object();

        /// <summary>Every line shown so far, oldest first.</summary>
        public static readonly List<string> Shown = new List<string>();

        /// <summary>Answers for the next questions, taken before AnswerSource is asked.</summary>
        public static readonly Queue<string> Answers = new Queue<string>();

        /// <summary>Asked for an answer when Answers is empty; null (or no source) dismisses the question.</summary>
        public static Func<string, string> AnswerSource;

        /// <summary>Where each shown line goes besides Shown.</summary>
        public static Action<string> Output;

        public static void Show(string kind, string text)
        {
            string line = kind + ": " + text;
            lock (Sync)
            {
                Shown.Add(line);
            }
            Action<string> output = Output;
            if (output != null)
            {
                output(line);
            }
        }

        /// <summary>Shows a question with its choices and returns the answer, or null when dismissed.</summary>
        public static string Ask(string kind, string text, params string[] choices)
        {
            Show(kind, choices != null && choices.Length > 0 ? text + " [" + string.Join(" | ", choices) + "]" : text);
            lock (Sync)
            {
                if (Answers.Count > 0)
                {
                    return Answers.Dequeue();
                }
            }
            Func<string, string> source = AnswerSource;
            return source == null ? null : source(text);
        }

        /// <summary>Forgets what was shown and the queued answers.</summary>
        public static void Reset()
        {
            lock (Sync)
            {
                Shown.Clear();
                Answers.Clear();
            }
        }
    }
}
