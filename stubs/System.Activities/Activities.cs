// Stand-in for the framework's System.Activities (the workflow runtime of the CRM host), which Mono lacks.
// It mirrors, with the framework's signatures, only the members that code compiled against the framework
// reference uses: the activity and argument types, the activity contexts and the WorkflowInvoker.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Activities
{
    /// <summary>
    /// A unit of work a workflow runs.
    /// </summary>
    public abstract class Activity
    {
    }

    /// <summary>
    /// An activity whose work is the code of its Execute method.
    /// </summary>
    public abstract class CodeActivity : Activity
    {
        protected CodeActivity()
        {
        }

        protected abstract void Execute(CodeActivityContext context);

        internal void Run(CodeActivityContext context)
        {
            Execute(context);
        }
    }

    /// <summary>
    /// The context of one run of an activity: its argument values and the host's extensions.
    /// </summary>
    public class ActivityContext
    {
        internal readonly Dictionary<Argument, object> Values = new Dictionary<Argument, object>();
        internal readonly List<object> Extensions = new List<object>();

        internal ActivityContext()
        {
        }

        /// <summary>
        /// The first extension of type T the host added, or null.
        /// </summary>
        public T GetExtension<T>() where T : class
        {
            return Extensions.OfType<T>().FirstOrDefault();
        }
    }

    /// <summary>
    /// The context of one run of a CodeActivity.
    /// </summary>
    public class CodeActivityContext : ActivityContext
    {
        internal CodeActivityContext()
        {
        }
    }

    /// <summary>
    /// An activity's argument; its value lives in the context of a run.
    /// </summary>
    public abstract class Argument
    {
        public T Get<T>(ActivityContext context)
        {
            object value;
            return context.Values.TryGetValue(this, out value) ? (T)value : default(T);
        }
    }

    public abstract class InArgument : Argument
    {
    }

    /// <summary>
    /// An input argument, set from the inputs given to the invoker.
    /// </summary>
    public sealed class InArgument<T> : InArgument
    {
    }

    public abstract class OutArgument : Argument
    {
    }

    /// <summary>
    /// An output argument, handed back among the invoker's outputs.
    /// </summary>
    public sealed class OutArgument<T> : OutArgument
    {
        public void Set(ActivityContext context, T value)
        {
            context.Values[this] = value;
        }
    }

    /// <summary>
    /// Runs an activity with input arguments and extensions, and returns its output arguments.
    /// </summary>
    public sealed class WorkflowInvoker
    {
        private readonly Activity workflow;

        public WorkflowInvoker(Activity workflow)
        {
            this.workflow = workflow;
            Extensions = new Hosting.WorkflowInstanceExtensionManager();
        }

        public Hosting.WorkflowInstanceExtensionManager Extensions { get; private set; }

        /// <summary>
        /// Gives each argument property of the activity its input value by name (creating the
        /// argument when the property is null, as the framework does), runs the activity and returns
        /// the values of its output arguments by name. The activity's exceptions pass through.
        /// </summary>
        public IDictionary<string, object> Invoke(IDictionary<string, object> inputs)
        {
            var context = new CodeActivityContext();
            context.Extensions.AddRange(Extensions.Items);
            var arguments = new Dictionary<string, Argument>();
            foreach (var property in workflow.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!typeof(Argument).IsAssignableFrom(property.PropertyType))
                {
                    continue;
                }
                var argument = (Argument)property.GetValue(workflow);
                if (argument == null)
                {
                    argument = (Argument)Activator.CreateInstance(property.PropertyType);
                    property.SetValue(workflow, argument);
                }
                arguments[property.Name] = argument;
                object value;
                if (argument is InArgument && inputs != null && inputs.TryGetValue(property.Name, out value))
                {
                    context.Values[argument] = value;
                }
            }

            ((CodeActivity)workflow).Run(context);

            return arguments.Where(a => a.Value is OutArgument).ToDictionary(a => a.Key, a => a.Value.Get<object>(context));
        }
    }
}

namespace System.Activities.Hosting
{
    /// <summary>
    /// The extensions a host gives to the activities it runs.
    /// </summary>
    public class WorkflowInstanceExtensionManager
    {
        internal readonly List<object> Items = new List<object>();

        public virtual void Add(object singletonExtension)
        {
            Items.Add(singletonExtension);
        }
    }
}
