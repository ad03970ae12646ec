/*
 * Lets scene loading run content setup as a coroutine and report progress.
 */
using System.Collections;

// 场景加载过程中的回调：加载场景内容并报告进度
public interface ILoadLevelCallback
{
    IEnumerator StartLoad(string eventName, JsonTree ps);
    float GetLoadProgress();
}
