/*
 * Supplies the fixed markers "<<" and ">>" as static properties named for Rx and Tx.
 */
using System;

namespace Lanrotor.Common.Io.Extensions
{
    public static class StringExtensions
    {
        public static String RxArrowString
        {
            get { return "<<"; }
        }

        public static String TxArrowString
        {
            get { return ">>"; }
        }
    }
}
