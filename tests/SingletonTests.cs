/*
 * Tests that Singleton allows a single instance: after the first construction Inst returns it, and
 * a second construction throws Exception and leaves Inst on the first instance.
 */
using System;
using Xunit;

namespace Util.Tests
{
    public class SingletonTests
    {
        class Only : Singleton<Only>
        {
        }

        [Fact]
        public void SecondCreationThrows()
        {
            var first = new Only();
            Assert.Same(first, Only.Inst());
            Assert.Throws<Exception>(() => new Only());
            Assert.Same(first, Only.Inst());
        }
    }
}
