using System.Collections.Generic;
using UnityEngine;

namespace SoManyMe
{
    /// <summary>
    /// Обеспечивает работу с временными интервалами, для описания предыстории.
    /// Хранит лог позиций фаргуса. Они могут отличаться в конкретной сцене, поэтому 
    /// можно восстановить завершенную сцену, но с другими/измененным факторами и
    /// проиграть на другой позиции.
    /// </summary>
    public class Timeline
    {
        float mRecordTime;
        List<FargoLog> mLogs;
        int mIndex;
        int mStartIndex;
        float mStartTime;
        float mCollectedTime;
        public float skipTime;
        public int skipIndex = -1;
        float mDoubleRecordTime;

        public Timeline(float recordTime)
        {
            mRecordTime = recordTime;
            mDoubleRecordTime = mRecordTime * 2;
            mLogs = new List<FargoLog>();
        }

        public void Clear()
        {
            mIndex = 0;
            mStartIndex = 0;
            mStartTime = 0f;
            mCollectedTime = 0f;
            mLogs.Clear();
            // The record time is zeroed, but mDoubleRecordTime keeps its value from the
            // constructor.
            mRecordTime = 0f;
            skipIndex = -1;
            skipTime = 0f;
        }

        public FargoLog LastLog
        {
            get
            {
                int count = mLogs.Count;
                if (count > 0)
                    return mLogs[count - 1];
                return null;
            }
        }

        /// <summary>
        /// Добавляет лог в конец
        /// </summary>
        public void AddLog(FargoLog log)
        {
            log.index = mIndex;
            mLogs.Add(log);
            mCollectedTime += log.deltaTime;
            mIndex++;

            // Проверяем, что не превышено допустимое время для хранения истории
            // В два раза больше заданного времени
            if (mCollectedTime > mDoubleRecordTime)
            {
                int logCount = mLogs.Count;
                FargoLog lastLog = mLogs[logCount - 1];
                int removeFrom = 0;
                // mCollectedTime already exceeds twice the record time here, so timeFrom reaches
                // back that full span from the last log's end; entries starting before it are
                // dropped.
                float timeFrom = lastLog.endTime - mCollectedTime;
                // Trimming stops 20 entries short of the end, so at least about 20 recent logs are
                // always kept even when they all fall before timeFrom.
                for (int i = 1; i < logCount - 20; i++)
                {
                    removeFrom = i;
                    if (mLogs[i].startTime > timeFrom)
                        break;
                }
                // removeFrom stays 0 when fewer than 22 logs exist, so nothing is removed and the
                // history keeps growing past the limit.
                mLogs.RemoveRange(0, removeFrom);

                FargoLog firstLog = mLogs[0];

                mStartTime = firstLog.startTime;
                mStartIndex = firstLog.index;

                // The collected time is recomputed from the kept range instead of subtracting
                // removed deltas, so it matches the first and last logs exactly.
                mCollectedTime = lastLog.endTime - firstLog.startTime;
            }
        }

        /// <summary>
        /// Возвращает лог соответствующий запрашиваемому времени
        /// </summary>
        public FargoLog FindLog(float time, int previousIndex)
        {
            // Время не должно быть отрицательным
            if (time < 0f)
                return null;


            if (mLogs == null)
                return null;

            int logCount = mLogs.Count;
            if (logCount <= 0)
                return null;

            // Если требуемое время меньше даты начала истории, возвращаем первый лог
            if (time < mStartTime)
                return mLogs[0];

            // previousIndex is an absolute log index; subtracting mStartIndex maps it into the
            // trimmed list. For example, previousIndex 130 with mStartIndex 100 starts the scan at
            // list position 30.
            int startLogIndex = previousIndex - mStartIndex;
            if (startLogIndex < 0)
                startLogIndex = 0;

            FargoLog lastLog = null;

            // The scan walks forward through next links and stops at the last log whose successor
            // starts after the requested time.
            for (int i = startLogIndex; i < logCount; i++)
            {
                lastLog = mLogs[i];
                if (lastLog.next == null)
                    break;
                if (lastLog.next.startTime > time)
                    break;
            }

            return lastLog;
        }

        public void UpdateLog(FargoLog log, float dt)
        {
            // Time is also added when log is null, so mCollectedTime can grow without a matching
            // log.
            mCollectedTime += dt;
            if (log != null)
            {
                log.deltaTime += dt;
                log.endTime += dt;
            }
        }
    }
}
