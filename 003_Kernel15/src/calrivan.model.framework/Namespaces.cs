// 统计报表控制器（010 QuestionChart、OrginChartInfo、ProTrainChartInfo）引用的命名空间，其中没有用到的类型
namespace calrivan.common.config { }
namespace calrivan.model.framework.auth { }
