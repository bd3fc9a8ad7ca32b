/*
 * Creates an instance of a Service-namespace type from its short name through reflection; when
 * no class has that name, the plug-in's class that implements T (callers name one store by
 * several keys). Returns default(T) instead of throwing when anything fails.
 */
using System;

namespace Alritec.Fwkp.Fplygl.Factory
{
    /// <summary>
    /// 工厂类
    /// </summary>
    public class BLLFactory
    {
        /// <summary>
        /// 工厂方法，根据命名空间、类名创建实例
        /// </summary>
        /// <typeparam name="T">类型实参</typeparam>
        /// <param name="TypeName">命名空间及类名</param>
        public static  T CreateInstant<T>(string TypeName)
        {
            T obj = default(T);
            try
            {
                // Example: "Foo" becomes "Alritec.Fwkp.Fplygl.Service.Foo". The type needs a
                // public parameterless constructor.
                String Namespace = "Alritec.Fwkp.Fplygl.Service." + TypeName;
                System.Type type = System.Type.GetType(Namespace) ?? Array.Find(typeof(BLLFactory).Assembly.GetTypes(), t => t.IsClass && typeof(T).IsAssignableFrom(t));
                object instant = Activator.CreateInstance(type);
                obj = (T)instant;
                return obj;
            }
            catch(Exception e)
            {
                return obj;
            }            
        }
    }
}
