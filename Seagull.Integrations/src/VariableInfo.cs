using System;
using System.Threading.Tasks;

namespace Seagull.Integrations {
   /// <summary>
   /// A way to declate a variable that does not have a value yet.
   /// </summary>
   public class VariableInfo {
      public event Action<String, Object> SampleValueChangedEvent;
      private Object _sampleValue;
      /// <summary>
      /// Volatile so that a provider cleared by one thread is seen as null by the others.
      /// </summary>
      private volatile Func<Object> _sampleValueProvider;

      /// <summary>
      /// Copies the cached value and any provider that has not run yet; the event subscribers are
      /// not copied.
      /// </summary>
      public VariableInfo(VariableInfo variableInfo) {
         this.VariableName = variableInfo.VariableName;
         this.VariableType = variableInfo.VariableType;
         this._sampleValue = variableInfo._sampleValue;
         this._sampleValueProvider = variableInfo._sampleValueProvider;
      }
      /// <summary>
      /// Constructor for sample value
      /// </summary>
      public VariableInfo(String variableName, Type variableType, Object sampleValue) {
         this.VariableName = variableName;
         this.VariableType = variableType;
         this._sampleValue = sampleValue;
      }
      /// <summary>
      /// Constructor for value provided by a function
      /// </summary>
      public VariableInfo(String variableName, Type variableType) : this(variableName, variableType, (Object)null) { }

      public VariableInfo(String variableName, Type variableType, Func<Object> sampleValueProvider) {
         this.VariableName = variableName;
         this.VariableType = variableType;
         this._sampleValueProvider = sampleValueProvider;
      }

      /// <summary>
      /// Gets the variable name
      /// </summary>
      public String VariableName { get; private set; }
      /// <summary>
      /// Gets the variable type
      /// </summary>
      public Type VariableType { get; private set; }
      
      /// <summary>
      /// Gets reference to a initial sample value of the variable or null.
      /// Note: This call can start async process that will initialize the value and call the SampleValueChangedEvent.
      /// </summary>
      public Object SampleValue {
         get {
            if(this._sampleValue != null) {
               return this._sampleValue;
            }
            //_sampleValueProvider can be function that initializes _sampleValue asynchronously, we need to start it only one time.
            if(this._sampleValueProvider != null) {
               // Each read with no value yet queues a task; the tasks race to take the provider
               // and clear it, and only the one that finds it non-null calls it.
               Task.Factory.StartNew(() => {
                  //if more threads are calling the property SampleValueProvider will be always provided to only one of them with other getting null
                  var valueProvider = this._sampleValueProvider;
                  this._sampleValueProvider = null;
                  //We need to be sure that value provider is called only one time
                  if(valueProvider != null) {
                     try {
                        var tmpValue = valueProvider();
                        // Raises the change event only when the provider returns a different
                        // reference from the cached one.
                        if(this._sampleValue != tmpValue) {
                           this._sampleValue = tmpValue;
                           //Call the change event
                           var sampleValueChangedEvent = this.SampleValueChangedEvent;
                           if(sampleValueChangedEvent != null) {
                              sampleValueChangedEvent(this.VariableName, tmpValue);
                           }
                        }
                     }
                     catch { }
                  }
               });
            }
            
            // Returns before the background task finishes, so the first read usually gives null
            // and callers should listen to SampleValueChangedEvent.
            return this._sampleValue;
         }
      }
   }
}
