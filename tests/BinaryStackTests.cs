/*
 * Checks that BinaryStack pops values in the order its comparison defines, whatever the insertion
 * order, and that Find and Pop on an empty stack return false.
 */
using System;
using System.Linq;
using Xunit;

namespace Util.Tests
{
    public class BinaryStackTests
    {
        [Fact]
        public void PopsInOrderOfComparison()
        {
            var stack = new BinaryStack<int>((a, b) => a.CompareTo(b));
            // Inserts 0 to 4999 in a scrambled order, so the ascending pop sequence cannot come
            // from insertion order.
            var values = Enumerable.Range(0, 5000).OrderBy(i => (i * 7919) % 5003).ToArray();
            foreach (int v in values)
                stack.Add(v);

            Assert.True(stack.Find(v => v == 4321));
            Assert.False(stack.Find(v => v == 5000));
            int popped;
            for (int expected = 0; expected < 5000; expected++)
            {
                Assert.True(stack.Pop(out popped));
                Assert.Equal(expected, popped);
            }
            Assert.False(stack.Pop(out popped));
        }
    }
}
