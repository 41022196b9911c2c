/*
 * Lets a property declare, possibly more than once, which named properties it depends on and in
 * which context. The context determines the path prefix.
 */
using System;

namespace SelreLin.MVVM.Attributes
{
    public enum DependsOnContext
    {
        Class,
        Model,
        Computed,
        Default,
        InternalProperty,
        Local,
        ViewBinding,
        ViewDisplayString,
        ViewModel
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DependsOnAttribute : Attribute
    {
        /// <summary>
        /// Class, and every context other than Model or Computed, leaves ContextPath null, because
        /// the fallback branch reads the still-unset property.
        /// </summary>
        public DependsOnAttribute(DependsOnContext context, params string[] properties)
        {
            Context = context;
            Properties = properties;
            ContextPath = Context switch
            {
                DependsOnContext.Class => null,
                DependsOnContext.Model => "Model",
                DependsOnContext.Computed => "Computed",
                _ => ContextPath
            };
        }

        /// <summary>
        /// Dependencies listed without a context are treated as belonging to Model.
        /// </summary>
        public DependsOnAttribute(params string[] properties)
            : this(DependsOnContext.Model, properties)
        {
        }

        public DependsOnContext Context { get; }
        public string[] Properties { get; }
        public string? ContextPath { get; }
    }
}
