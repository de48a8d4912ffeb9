/*
 * A dialog view whose ShowDialog returns a bool, taking an owner, a LabModules value and, in one
 * overload, a string validator.
 */
using Torritix.Tuning.SQLSvr.Business.Common;
using System;
using System.Waf.Applications;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Views
{
    public interface ISelectConnectionView : IView
    {
        bool ShowDialog(object aOwner, LabModules aModule, Func<string, bool> aValidateFun);
        bool ShowDialog(object aOwner, LabModules aModule);
    }
}
