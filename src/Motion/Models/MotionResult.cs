/*
 * Holds the outcome of a motion operation as an immutable value: a MotionErrorCode, an int raw
 * code and an optional message. Success depends only on Code being MotionErrorCode.Success, so a
 * success may carry a nonzero RawCode. Ok and Fail are shorthands for the constructor, and
 * equality and hashing use all three fields.
 */
using System;
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.Models
{
    /// <summary>
    /// 运动操作结果。
    /// </summary>
    public readonly struct MotionResult : IEquatable<MotionResult>
    {
        public MotionErrorCode Code { get; }
        public int RawCode { get; }
        public string? Message { get; }

        public bool IsSuccess => Code == MotionErrorCode.Success;
        public bool IsFailure => Code != MotionErrorCode.Success;

        public MotionResult(MotionErrorCode code, int rawCode = 0, string? message = null)
        {
            Code = code;
            RawCode = rawCode;
            Message = message;
        }

        /// <summary>创建成功结果。</summary>
        public static MotionResult Ok(int rawCode = 0, string? message = null)
            => new MotionResult(MotionErrorCode.Success, rawCode, message);

        /// <summary>创建失败结果。</summary>
        public static MotionResult Fail(MotionErrorCode code, int rawCode = 0, string? message = null)
            => new MotionResult(code, rawCode, message);

        public override string ToString()
        {
            // A success prints only its raw code and drops Message: Ok(5, "x") gives "OK (raw=5)".
            if (IsSuccess) return $"OK (raw={RawCode})";
            // The message part is added only when Message is non-null, giving for example "{Code}
            // (raw=3)" or "{Code} (raw=3, msg=m)".
            return $"{Code} (raw={RawCode}{(Message != null ? $", msg={Message}" : "")})";
        }

        // ==================== IEquatable 实现 ====================

        /// <inheritdoc />
        public bool Equals(MotionResult other)
        {
            // Message is compared by string content, so two results with the same codes but
            // different messages are unequal.
            return Code == other.Code && RawCode == other.RawCode && Message == other.Message;
        }

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            return obj is MotionResult other && Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Equal results hash alike because the same three fields feed both Equals and the
            // hash; a null Message contributes 0.
            return ((int)Code * 397) ^ (RawCode * 31) ^ (Message?.GetHashCode() ?? 0);
        }

        /// <inheritdoc />
        public static bool operator ==(MotionResult left, MotionResult right) => left.Equals(right);

        /// <inheritdoc />
        public static bool operator !=(MotionResult left, MotionResult right) => !left.Equals(right);
    }
}
