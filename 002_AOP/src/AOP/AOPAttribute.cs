/*
 * Abstract method attribute; subclasses implement hooks taking call arguments and a return value.
 */
namespace AOP
{
    using System;


    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public abstract class AopAttribute : Attribute
    {
        public abstract void OnEntry(params object[] arguments);

        public abstract void OnExit(object returnValue);
    }
}
