/*
 * Declares only a delegate that passes an error message together with its sender.
 */
using NationalInstruments.VisaNS;
using System.ComponentModel.Design;

namespace Net.Core.Communication.GPIB.NI
{
    public delegate void ExceptionThrownEventHandler(object sender, string message);

}
