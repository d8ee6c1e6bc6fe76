/*
 * Checks the event-raising extensions SafeInvoke and AsyncSafeInvoke on both plain EventHandler
 * and generic EventHandler<T> delegates, and the string ToStream extension. Each test builds
 * multicast delegates from lambdas, raises them once, and asserts on what the handlers recorded or
 * on the exception thrown. The expected order of handlers and of inner exceptions therefore
 * follows the order of the += calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CALBETOR.UtilitiesLibrary.Extensions;
using Xunit;

namespace CALBETOR.UtilitiesLibrary.Tests.Extensions
{
    /// <summary>
    /// The event raising and string extensions that run without WPF.
    /// </summary>
    public class CALBETORExtensionsTests
    {
        /// <summary>
        /// An empty EventArgs subclass, so that the generic EventHandler&lt;T&gt; overloads get a
        /// type argument other than EventArgs.
        /// </summary>
        private class TextEventArgs : EventArgs
        {
        }

        [Fact]
        public void SafeInvoke_RunsEveryHandlerWithSenderAndArgs()
        {
            // Records in call order. The expected list is plainArgs, then this from the second
            // plain handler, then genericArgs, and nothing from the null delegate, which
            // SafeInvoke must accept without throwing.
            List<object> seen = new List<object>();
            EventHandler plain = (s, e) => seen.Add(e);
            plain += (s, e) => seen.Add(s);
            EventHandler<TextEventArgs> generic = (s, e) => seen.Add(e);

            EventArgs plainArgs = new EventArgs();
            TextEventArgs genericArgs = new TextEventArgs();
            plain.SafeInvoke(this, plainArgs);
            generic.SafeInvoke(this, genericArgs);
            ((EventHandler)null).SafeInvoke(this, plainArgs);

            Assert.Equal(new object[] { plainArgs, this, genericArgs }, seen);
        }

        [Fact]
        public void SafeInvoke_RunsAllHandlersThenThrowsEveryFailureTogether()
        {
            Exception first = new InvalidOperationException("first");
            Exception second = new ArgumentException("second");
            // Each delegate has two throwing handlers before a counting one, so lastRan reaching 2
            // shows that the third handler of both delegates still ran after the earlier ones
            // threw.
            int lastRan = 0;

            EventHandler plain = (s, e) => { throw first; };
            plain += (s, e) => { throw second; };
            plain += (s, e) => lastRan++;
            EventHandler<TextEventArgs> generic = (s, e) => { throw first; };
            generic += (s, e) => { throw second; };
            generic += (s, e) => lastRan++;

            AggregateException plainError = Assert.Throws<AggregateException>(() => plain.SafeInvoke(this, EventArgs.Empty));
            AggregateException genericError = Assert.Throws<AggregateException>(() => generic.SafeInvoke(this, new TextEventArgs()));

            // InnerExceptions must hold the very exception objects in subscription order, so the
            // failures are collected as thrown rather than replaced by new ones.
            Assert.Equal(new[] { first, second }, plainError.InnerExceptions);
            Assert.Equal(new[] { first, second }, genericError.InnerExceptions);
            Assert.Equal(2, lastRan);
        }

        [Fact]
        public void AsyncSafeInvoke_RunsEachHandlerOnItsOwnTaskWithoutThrowingToTheCaller()
        {
            // The count of 4 matches the four signalling handlers. The two throwing handlers never
            // signal, so a successful Wait means the handlers after each throwing one still ran.
            using (CountdownEvent done = new CountdownEvent(4))
            {
                EventHandler plain = (s, e) => { throw new InvalidOperationException(); };
                plain += (s, e) => done.Signal();
                plain += (s, e) => done.Signal();
                EventHandler<TextEventArgs> generic = (s, e) => { throw new InvalidOperationException(); };
                generic += (s, e) => done.Signal();
                generic += (s, e) => done.Signal();

                plain.AsyncSafeInvoke(this, EventArgs.Empty);
                generic.AsyncSafeInvoke(this, new TextEventArgs());

                Assert.True(done.Wait(TimeSpan.FromSeconds(5)), "not every handler ran");
            }
        }

        [Fact]
        public void ToStream_ReadsBackTheString()
        {
            // The non-ASCII letters make the test fail if ToStream writes bytes that
            // StreamReader's default UTF-8 decoding, with byte-order-mark detection, does not turn
            // back into the same text.
            using (StreamReader reader = new StreamReader("grüße\nline 2".ToStream()))
            {
                Assert.Equal("grüße\nline 2", reader.ReadToEnd());
            }
        }
    }
}
