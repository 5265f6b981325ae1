using System;

/// <summary>
/// 为了方便使用，只要子类继承就行，不用特别处理
/// public class Test : Singleton<Test>{}
/// 调用 Test.Inst().method
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class Singleton<T> where T : Singleton<T>
{   
    /// <summary>
    /// 构造函数
    /// </summary>
    public Singleton()
    {
        // The first constructed subclass instance becomes Instance. Constructing a second one
        // throws.
        if (Instance == null)
        {
            Instance = (T)this;
        }
        else
        {
            throw new Exception("Can't be create twice!");
        }

    }
    
    /// <summary>
    /// 设置属性
    /// </summary>
    public static T Instance { get; private set; }  //全局静态属性

    /// <summary>
    /// 更加方便
    /// </summary>
    /// <returns></returns>
    public static T Inst()
    {
        // Returns null until a subclass instance has been constructed.
        return Singleton<T>.Instance;
    }

}
