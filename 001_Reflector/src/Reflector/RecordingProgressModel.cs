/*
 * Bindable progress pair: Total and Written are unsigned 64-bit counters. Each raises
 * NotifyPropertyChanged only when its value actually changes, so assigning the same value again
 * triggers no binding update.
 */
using System;

namespace Reflector
{
    public class ProgressModel : SquirrelsWPFObjects.SquirrelsBaseClass
    {
        private UInt64 _total;
        private UInt64 _written;
        public UInt64 Total {
            get {
                return this._total;
            }
            set {
                if (this._total != value) {
                    this._total = value;
                    this.NotifyPropertyChanged("Total");
                }
            }
        }

        public UInt64 Written
        {
            get {
                return this._written;
            }
            set {
                if (this._written != value) {
                    this._written = value;
                    this.NotifyPropertyChanged("Written");
                }
            }
        }
    }
}
