// 任务类别（配置 task_type.category，写名字或数值）：每日任务、成就
// 没有类别的任务两类都不是
public enum TASK_CATEGORY
{
    DAILY_TASK = 1,
    ACHIEVEMENT = 2,
}
