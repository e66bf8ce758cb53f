using System;
using System.Collections.Generic;
using Xunit;
using ZalneTro;

namespace Tests.Base
{
    public class WaitWindowTests
    {
        [Fact]
        public void ShowReturnsTheWorkersResult()
        {
            object result = WaitWindow.Show((sender, e) =>
            {
                WaitWindow.Instance.setProgress(50);
                WaitWindow.Instance.setText("half");
                e.Result = (string)e.Arguments[0] + (int)e.Arguments[1];
            }, "wait", false, "x", 7);

            Assert.Equal("x7", result);
        }

        [Fact]
        public void ShowThrowsTheWorkersException()
        {
            Assert.Throws<KeyNotFoundException>(() =>
                WaitWindow.Show((sender, e) => { throw new KeyNotFoundException(); }, "wait", true));
        }
    }
}
