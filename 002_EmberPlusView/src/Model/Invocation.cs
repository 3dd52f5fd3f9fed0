/*
 * Records one call of a Function: the id the registrar assigned, the named argument values sent,
 * and the reply once it arrives. The reply is kept in an observable collection that holds at most
 * one entry through the InvocationResult setter.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lanrotor.Common.Aop.ComponentModel;

namespace EmberPlusView.Model
{
    [NotifyPropertyChangedAttribute]
    internal sealed class Invocation : NotifyPropertyChanged
    {
        private readonly ObservableCollection<InvocationResult> _results = new ObservableCollection<InvocationResult>();

        #region | Constructors: Public |

        public Invocation(int invocationId, Function function, ElementProperty[] arguments)
        {
            InvocationId = invocationId;
            Function = function;
            Arguments = arguments;
        }

        #endregion

        #region | Instance Properties: Public |

        public int InvocationId { get; private set;}

        public Function Function { get; private set;}

        public IEnumerable<ElementProperty> Arguments { get; private set; }
        
        public IEnumerable<InvocationResult> InvocationResults
        {
            get { return _results; } 
        }
        
        public InvocationResult InvocationResult
        {
            get { return _results.FirstOrDefault(); }
            set 
            {
                // Setting a different result clears the collection, adds the new result and then
                // raises the change. Setting a value equal to the current one does nothing.
                var first = _results.FirstOrDefault();
                if (first != value)
                {
                    _results.Clear();
                    _results.Add(value);
                    this.OnPropertyChanged("InvocationResult");
                }
            }
        }

        #endregion
    }
}
