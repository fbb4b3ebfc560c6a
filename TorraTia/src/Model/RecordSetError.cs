/*
 * Ok and NoError alias None, so all three compare equal.
 */
using Seagull.Wpf.Mvvm;
using Seagull.Data.Core;

namespace TorraTia.Model
{
    public enum RecordSetError { None, ConnectionError, Ok = None, NoError = None }
}
