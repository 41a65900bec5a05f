/*
 * Answers SECS-II stream 14 object-service requests for functions 1, 5, 7, 11 and 13, builds each
 * reply body, and wraps it in a frame one function higher. Object requests go through
 * NormalizeObjectSpec and ParseObjectSpec to split a class from an id. CreateObjectAttributeItem
 * then picks a per-class builder by class name. Variables, constants, reports, events and alarms
 * are read from the model repository, while carrier, load port and material objects are read from
 * the shared runtime state. Function 5 writes carrier data into that state and function 11 clears
 * it, so later carrier and load port reads show whatever those calls last left. Malformed input or
 * an unknown class, id or attribute throws InvalidDataException, and every reply built here
 * carries status byte 0x00.
 */
using System.Globalization;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Secs2;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace BRAVANIA.SecsGem.Gem.Handlers
{
    /// <summary>
    /// 处理 SEMI E39 S14 Object Services。
    /// </summary>
    public sealed class S14ObjectServicesStreamHandler : ISecsStreamHandler
    {
        /// <summary>
        /// Used for lookups of variables, equipment constants, reports, collection events and
        /// alarms by numeric id.
        /// </summary>
        private readonly ISecsGemModelRepository _modelRepository;
        private readonly SecsGemRuntimeState _runtimeState;
        /// <summary>
        /// May be null; it is passed unchanged to the report, collection event and alarm lookups
        /// and is not read anywhere else in this class.
        /// </summary>
        private readonly SecsGemHostDynamicState? _hostDynamicState;

        /// <summary>
        /// 初始化 S14 Object Services 处理器。
        /// </summary>
        /// <param name="modelRepository">GEM 模型仓储。</param>
        /// <param name="runtimeState">GEM 运行时状态。</param>
        /// <param name="hostDynamicState">Host 注册的动态状态来源；为空时按本地运行时处理。</param>
        public S14ObjectServicesStreamHandler(ISecsGemModelRepository modelRepository, SecsGemRuntimeState runtimeState, SecsGemHostDynamicState? hostDynamicState = null)
        {
            _modelRepository = modelRepository;
            _runtimeState = runtimeState;
            _hostDynamicState = hostDynamicState;
        }

        /// <summary>
        /// 获取本处理器支持的 SECS stream。
        /// </summary>
        public byte Stream => 14;

        /// <summary>
        /// 判断本处理器是否能处理指定 stream/function。
        /// </summary>
        /// <param name="stream">SECS stream。</param>
        /// <param name="function">SECS function。</param>
        public bool CanHandle(byte stream, byte function)
        {
            // This set must match the cases in the HandleAsync switch, because any other function
            // routed here reaches its throwing default arm.
            return stream == Stream && function is 1 or 5 or 7 or 11 or 13;
        }

        /// <summary>
        /// 处理 S14 请求并返回对应的 SxF2/F6/F8/F12/F14 响应。
        /// </summary>
        /// <param name="request">收到的 S14 请求帧。</param>
        /// <param name="cancellationToken">取消令牌。</param>
        public Task<HsmsFrame> HandleAsync(HsmsFrame request, CancellationToken cancellationToken)
        {
            // Functions 1 and 5 pass the body with a null-forgiving operator, but their builders
            // still check for null and throw. Functions 7, 11 and 13 take a nullable body and
            // handle null themselves.
            SecsItem body = request.Header.Function switch
            {
                1 => CreateS14F2Body(request.Body!),
                5 => CreateS14F6Body(request.Body!),
                7 => CreateS14F8Body(request.Body),
                11 => CreateS14F12Body(request.Body),
                13 => CreateS14F14Body(request.Body),
                _ => throw new InvalidDataException($"不支持的 S14F{request.Header.Function}。")
            };

            // The reply is built synchronously and handed back as a completed task, and the
            // cancellation token is not consulted.
            return Task.FromResult(Reply(request, body));
        }

        /// <summary>
        /// 创建 S14F2 属性响应 Body。
        /// </summary>
        private SecsItem CreateS14F2Body(SecsItem requestBody)
        {
            if (requestBody is null)
            {
                throw new InvalidDataException("S14F1 Body 不能为空。");
            }

            (string objectSpec, IReadOnlyList<string> attributeNames) = ParseS14F1Request(requestBody);
            // Each requested attribute becomes L[2] { name, value } in request order. One
            // unsupported attribute throws, so the whole request fails and no partial reply is
            // sent.
            SecsItem[] dataItems = attributeNames
                .Select(attribute => SecsItem.List(
                    SecsItem.Ascii(attribute),
                    CreateObjectAttributeItem(objectSpec, attribute)))
                .ToArray();
            // Reply shape is L[2] { status 0x00, L[n] of attribute pairs }; for example, asking
            // "EC:10" for NAME gives L[2] { 00, L[1] { L[2] { "NAME", value } } }.
            return SecsItem.List(
                SecsItem.Binary([0x00]),
                SecsItem.List(dataItems));
        }
        /// <summary>
        /// 记录 S14F5 Carrier 读取请求并创建 S14F6 确认响应 Body。
        /// </summary>
        private SecsItem CreateS14F6Body(SecsItem requestBody)
        {
            if (requestBody is null)
            {
                throw new InvalidDataException("S14F5 Body 不能为空。");
            }

            (string loadPortId, string carrierId, string slotMap) = ParseS14CarrierReadRequest(requestBody);
            // The read is always recorded as successful and stamped with local time, which the
            // carrier READSTATE and READTIME attributes later report.
            _runtimeState.SetCarrierInfo(loadPortId, carrierId, slotMap, success: true, DateTime.Now);
            return SecsItem.Binary([0x00]);
        }

        /// <summary>
        /// 创建 S14F7 请求的 S14F8 属性响应 Body。
        /// </summary>
        private SecsItem CreateS14F8Body(SecsItem? requestBody)
        {
            // A missing body or an empty list defaults to "CARRIER:1". Any other body is
            // normalized, so a bare "5" becomes "VARIABLE:5".
            string objectSpec = requestBody is null || requestBody.IsList && requestBody.Items.Count == 0
                ? "CARRIER:1"
                : NormalizeObjectSpec(FormatSecsValue(requestBody));

            // F7 has no attribute selection, so every attribute listed for the object's class is
            // returned in GetObjectAttributeNames order.
            SecsItem[] dataItems = GetObjectAttributeNames(ParseObjectSpec(objectSpec).ObjectClass)
                .Select(attribute => SecsItem.List(
                    SecsItem.Ascii(attribute),
                    CreateObjectAttributeItem(objectSpec, attribute)))
                .ToArray();

            return SecsItem.List(
                SecsItem.Binary([0x00]),
                SecsItem.List(dataItems));
        }

        /// <summary>
        /// 清理 Carrier 信息并创建 S14F12 确认响应 Body。
        /// </summary>
        private SecsItem CreateS14F12Body(SecsItem? requestBody)
        {
            // Only a list with more than one item is rejected. A null body, a non-list item or a
            // one-item list is accepted, and its content is ignored.
            if (requestBody is { IsList: true, Items.Count: > 1 })
            {
                throw new InvalidDataException("S14F11 Body 格式无效。");
            }

            // Clearing happens regardless of which carrier or port the request named.
            _runtimeState.ClearCarrierInfo();
            return SecsItem.Binary([0x00]);
        }

        /// <summary>
        /// 创建 S14F13 请求的对象属性名列表响应 Body。
        /// </summary>
        private static SecsItem CreateS14F14Body(SecsItem? requestBody)
        {
            string objectClass = ParseS14ObjectClass(requestBody);
            IReadOnlyList<string> attributeNames = GetObjectAttributeNames(objectClass);
            // The class's attribute names are returned as ASCII items under status 0x00; an
            // unknown class throws inside GetObjectAttributeNames.
            return SecsItem.List(
                SecsItem.Binary([0x00]),
                SecsItem.List(attributeNames.Select(SecsItem.Ascii).ToArray()));
        }
        /// <summary>
        /// 基于请求帧 Header 创建同系统号的数据响应帧。
        /// </summary>
        private static HsmsFrame Reply(HsmsFrame request, SecsItem body)
        {
            SecsHeader header = request.Header;
            // For example, function 13 becomes 14. Device id, stream and system bytes are copied
            // from the request so the requester can match the reply to its transaction.
            return new HsmsFrame(SecsHeader.Data(header.DeviceId, header.Stream, (byte)(header.Function + 1), false, header.SystemBytes), body);
        }

        /// <summary>
        /// 解析 S14F1 请求为规范化 OBJSPEC 与属性名列表。
        /// </summary>
        private static (string ObjectSpec, IReadOnlyList<string> AttributeNames) ParseS14F1Request(SecsItem requestBody)
        {
            // A non-list body is a bare object spec, and in that case all attributes of its class
            // are returned.
            if (!requestBody.IsList)
            {
                string objectSpec = NormalizeObjectSpec(FormatSecsValue(requestBody));
                return (objectSpec, GetObjectAttributeNames(ParseObjectSpec(objectSpec).ObjectClass));
            }

            // The list form must be exactly L[2], and its second item must be a list of attribute
            // ids.
            if (requestBody.Items.Count != 2 || requestBody.Items[1].DataType != SecsDataType.List)
            {
                throw new InvalidDataException("S14F1 Body 必须是对象标识，或 L[2] { OBJSPEC, ATTRID列表 }。");
            }

            string normalizedObjectSpec = NormalizeObjectSpec(FormatSecsValue(requestBody.Items[0]));
            // Names are trimmed and upper-cased, and blank entries are dropped; for example, L{ "
            // name ", "" } yields ["NAME"], which the upper-case builder switches can match.
            string[] requestedAttributes = requestBody.Items[1].Items
                .Select(item => FormatSecsValue(item).Trim().ToUpperInvariant())
                .Where(attribute => !string.IsNullOrWhiteSpace(attribute))
                .ToArray();
            // An empty or all-blank attribute list falls back to every attribute of the class.
            IReadOnlyList<string> attributeNames = requestedAttributes.Length > 0
                ? requestedAttributes
                : GetObjectAttributeNames(ParseObjectSpec(normalizedObjectSpec).ObjectClass);
            return (normalizedObjectSpec, attributeNames);
        }

        /// <summary>
        /// 解析 S14F5 Carrier 读取请求体。
        /// </summary>
        private static (string LoadPortId, string CarrierId, string SlotMap) ParseS14CarrierReadRequest(SecsItem requestBody)
        {
            // A bare ASCII item is taken as a carrier id on the default port "LP1" with an empty
            // slot map.
            if (requestBody.DataType == SecsDataType.Ascii)
            {
                string carrierId = FormatSecsValue(requestBody).Trim();
                if (string.IsNullOrWhiteSpace(carrierId))
                {
                    throw new InvalidDataException("S14F5 CarrierId 不能为空。");
                }

                return ("LP1", carrierId, string.Empty);
            }

            // Beyond the ASCII case, the body must be a non-empty list; a non-ASCII scalar or an
            // empty list is rejected here.
            if (!requestBody.IsList || requestBody.Items.Count == 0)
            {
                throw new InvalidDataException("S14F5 Body 格式无效。");
            }

            IReadOnlyList<SecsItem> items = requestBody.Items;
            // One item: carrier id only, with the default port "LP1".
            if (items.Count == 1)
            {
                string carrierId = FormatSecsValue(items[0]).Trim();
                if (string.IsNullOrWhiteSpace(carrierId))
                {
                    throw new InvalidDataException("S14F5 CarrierId 不能为空。");
                }

                return ("LP1", carrierId, string.Empty);
            }

            // Two items: load port id then carrier id, and both must be non-blank.
            if (items.Count == 2)
            {
                string loadPortId = FormatSecsValue(items[0]).Trim();
                string carrierId = FormatSecsValue(items[1]).Trim();
                if (string.IsNullOrWhiteSpace(loadPortId) || string.IsNullOrWhiteSpace(carrierId))
                {
                    throw new InvalidDataException("S14F5 Body 缺少必要字段。");
                }

                return (loadPortId, carrierId, string.Empty);
            }

            // Three items: port, carrier and slot map. The slot map may be blank, but the port and
            // carrier may not.
            if (items.Count == 3)
            {
                string loadPortId = FormatSecsValue(items[0]).Trim();
                string carrierId = FormatSecsValue(items[1]).Trim();
                string slotMap = FormatSecsValue(items[2]).Trim();
                if (string.IsNullOrWhiteSpace(loadPortId) || string.IsNullOrWhiteSpace(carrierId))
                {
                    throw new InvalidDataException("S14F5 Body 缺少必要字段。");
                }

                return (loadPortId, carrierId, slotMap);
            }

            // Lists with four or more items are rejected.
            throw new InvalidDataException("S14F5 Body 格式无效。");
        }
        /// <summary>
        /// 解析 S14F13 请求中的对象类别名称。
        /// </summary>
        private static string ParseS14ObjectClass(SecsItem? requestBody)
        {
            if (requestBody is null)
            {
                throw new InvalidDataException("S14F13 Body 不能为空。");
            }

            SecsItem current = requestBody;
            // Nested lists are unwrapped by always taking their first item; for example, L{ L{
            // "ALARM:3" } } resolves to "ALARM:3". An empty list at any depth throws.
            while (current.IsList)
            {
                if (current.Items.Count == 0)
                {
                    throw new InvalidDataException("S14F13 对象类别不能为空。");
                }

                current = current.Items[0];
            }

            // A full-width colon is folded into ':' so that it works as a separator below.
            string objectClass = FormatSecsValue(current).Replace('：', ':').Trim();
            // A purely numeric value such as "42" is treated as a variable id, matching the
            // default in NormalizeObjectSpec.
            if (uint.TryParse(objectClass, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
            {
                return "VARIABLE";
            }

            // Only the text before the first ':' or '?' counts as the class; for example,
            // "carrier?1" gives "CARRIER".
            int separatorIndex = objectClass.IndexOfAny([':', '?']);
            string normalizedClass = (separatorIndex >= 0 ? objectClass[..separatorIndex] : objectClass).Trim().ToUpperInvariant();
            if (string.IsNullOrWhiteSpace(normalizedClass))
            {
                throw new InvalidDataException("S14F13 对象类别不能为空。");
            }

            return normalizedClass;
        }

        /// <summary>
        /// 根据对象标识与属性名创建 S14 属性值 Item。
        /// </summary>
        private SecsItem CreateObjectAttributeItem(string objectSpec, string attribute)
        {
            (string objectClass, string objectId) = ParseObjectSpec(objectSpec);
            // Several aliases map to the same builder. The numeric classes parse their id with
            // ParseObjectId, which throws FormatException or OverflowException rather than
            // InvalidDataException when the id is not a valid uint.
            return objectClass switch
            {
                "VARIABLE" or "VID" => CreateVariableAttributeItem(ParseObjectId(objectId), attribute),
                "EC" or "EQUIPMENT_CONSTANT" or "ECID" => CreateEquipmentConstantAttributeItem(ParseObjectId(objectId), attribute),
                "REPORT" or "RPTID" => CreateReportAttributeItem(ParseObjectId(objectId), attribute),
                "CEID" or "EVENT" or "COLLECTION_EVENT" => CreateEventAttributeItem(ParseObjectId(objectId), attribute),
                "ALID" or "ALARM" => CreateAlarmAttributeItem(ParseObjectId(objectId), attribute),
                "CARRIER" => CreateCarrierAttributeItem(attribute),
                "LOADPORT" => CreateLoadPortAttributeItem(objectId, attribute),
                "MATERIAL" => CreateMaterialAttributeItem(objectId, attribute),
                _ => throw new InvalidDataException($"不支持的 S14 对象类别：{objectClass}。")
            };
        }

        /// <summary>
        /// 创建变量对象属性值 Item。
        /// </summary>
        private SecsItem CreateVariableAttributeItem(uint vid, string attribute)
        {
            // VALUE reports the model's static value, not a live reading.
            if (!_modelRepository.TryGetVariable(vid, out SecsGemVariableModel variable))
            {
                throw new InvalidDataException($"未知 S14 变量对象：{vid}。");
            }

            return attribute switch
            {
                "ID" => SecsItem.U4(variable.Vid),
                "NAME" => SecsItem.Ascii(variable.Name),
                "TYPE" => SecsItem.Ascii(variable.Type),
                "UNITS" => SecsItem.Ascii(variable.Units),
                "VALUE" => SecsItem.Ascii(variable.StaticValue),
                "CATEGORY" => SecsItem.Ascii(variable.Category.ToString()),
                _ => throw new InvalidDataException($"变量对象不支持属性：{attribute}。")
            };
        }

        /// <summary>
        /// 创建设备常量对象属性值 Item。
        /// </summary>
        private SecsItem CreateEquipmentConstantAttributeItem(uint ecid, string attribute)
        {
            if (!_modelRepository.TryGetEquipmentConstant(ecid, out SecsGemEquipmentConstantModel equipmentConstant))
            {
                throw new InvalidDataException($"未知 S14 设备常量对象：{ecid}。");
            }

            return attribute switch
            {
                "ID" => SecsItem.U4(equipmentConstant.Ecid),
                "NAME" => SecsItem.Ascii(equipmentConstant.Name),
                "TYPE" => SecsItem.Ascii(equipmentConstant.Type),
                "UNITS" => SecsItem.Ascii(equipmentConstant.Units),
                "VALUE" => SecsItem.Ascii(equipmentConstant.CurrentValue),
                "MIN" => SecsItem.Ascii(equipmentConstant.MinimumValue),
                "MAX" => SecsItem.Ascii(equipmentConstant.MaximumValue),
                _ => throw new InvalidDataException($"设备常量对象不支持属性：{attribute}。")
            };
        }

        /// <summary>
        /// 创建报告对象属性值 Item。
        /// </summary>
        private SecsItem CreateReportAttributeItem(uint reportId, string attribute)
        {
            // The host dynamic state is passed to the lookup, which can affect whether the report
            // is found.
            if (!_modelRepository.TryGetReport(reportId, out SecsGemReportModel report, _hostDynamicState))
            {
                throw new InvalidDataException($"未知 S14 报告对象：{reportId}。");
            }

            return attribute switch
            {
                "ID" => SecsItem.U4(report.RptId),
                "NAME" => SecsItem.Ascii(report.Name),
                "VIDLIST" => SecsItem.List(report.VidList.Select(vid => SecsItem.U4(vid)).ToArray()),
                _ => throw new InvalidDataException($"报告对象不支持属性：{attribute}。")
            };
        }

        /// <summary>
        /// 创建事件对象属性值 Item。
        /// </summary>
        private SecsItem CreateEventAttributeItem(uint collectionEventId, string attribute)
        {
            if (!_modelRepository.TryGetCollectionEvent(collectionEventId, out SecsGemCollectionEventModel collectionEvent, _hostDynamicState))
            {
                throw new InvalidDataException($"未知 S14 事件对象：{collectionEventId}。");
            }

            return attribute switch
            {
                "ID" => SecsItem.U4(collectionEvent.CeId),
                "NAME" => SecsItem.Ascii(collectionEvent.Name),
                "ENABLED" => SecsItem.Boolean(collectionEvent.Enabled),
                "DATAID" => SecsItem.U4(collectionEvent.DataId),
                "LINKEDREPORTS" => SecsItem.List(collectionEvent.LinkedRptIds.Select(reportId => SecsItem.U4(reportId)).ToArray()),
                _ => throw new InvalidDataException($"事件对象不支持属性：{attribute}。")
            };
        }

        /// <summary>
        /// 创建 Carrier 对象属性值 Item。
        /// </summary>
        private SecsItem CreateCarrierAttributeItem(string attribute)
        {
            // The carrier builder takes no object id, so "CARRIER:1" and "CARRIER:9" read the same
            // runtime carrier fields.
            return attribute switch
            {
                "ID" or "CARRIERID" => SecsItem.Ascii(_runtimeState.CarrierId),
                "SLOTMAP" => SecsItem.Ascii(_runtimeState.CarrierSlotMap),
                "STATE" or "CARRIERSTATE" => SecsItem.Ascii(_runtimeState.CarrierState),
                "READSTATE" => SecsItem.Ascii(_runtimeState.LastRfidReadSucceeded ? "SUCCESS" : "EMPTY"),
                "READTIME" => SecsItem.Ascii(_runtimeState.LastRfidReadTime?.ToString("yyyyMMddHHmmssff", CultureInfo.InvariantCulture) ?? string.Empty),
                "LASTEVENT" or "MATERIALEVENT" => SecsItem.Ascii(_runtimeState.LastMaterialEvent),
                "ACTIONSTATE" => SecsItem.Ascii(_runtimeState.CarrierActionState),
                "LASTACTION" => SecsItem.Ascii(_runtimeState.LastCarrierAction),
                "ACTIONTIME" => SecsItem.Ascii(_runtimeState.LastCarrierActionTime?.ToString("yyyyMMddHHmmssff", CultureInfo.InvariantCulture) ?? string.Empty),
                _ => throw new InvalidDataException($"Carrier 对象不支持属性：{attribute}。")
            };
        }

        /// <summary>
        /// When the runtime has no load port id, any requested id is accepted and echoed back by
        /// ID. Otherwise the id must match the stored one, ignoring case.
        /// </summary>
        private SecsItem CreateLoadPortAttributeItem(string objectId, string attribute)
        {
            if (!string.IsNullOrWhiteSpace(_runtimeState.LoadPortId)
                && !string.Equals(_runtimeState.LoadPortId, objectId, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"未知 LoadPort 对象：{objectId}。");
            }

            return attribute switch
            {
                "ID" => SecsItem.Ascii(string.IsNullOrWhiteSpace(_runtimeState.LoadPortId) ? objectId : _runtimeState.LoadPortId),
                "CARRIERID" => SecsItem.Ascii(_runtimeState.CarrierId),
                "SLOTMAP" => SecsItem.Ascii(_runtimeState.CarrierSlotMap),
                "STATE" or "LOADPORTSTATE" => SecsItem.Ascii(_runtimeState.LoadPortState),
                "LASTEVENT" or "MATERIALEVENT" => SecsItem.Ascii(_runtimeState.LastMaterialEvent),
                "ACTIONSTATE" => SecsItem.Ascii(_runtimeState.CarrierActionState),
                "LASTACTION" => SecsItem.Ascii(_runtimeState.LastCarrierAction),
                "ACTIONTIME" => SecsItem.Ascii(_runtimeState.LastCarrierActionTime?.ToString("yyyyMMddHHmmssff", CultureInfo.InvariantCulture) ?? string.Empty),
                _ => throw new InvalidDataException($"LoadPort 对象不支持属性：{attribute}。")
            };
        }

        private SecsItem CreateMaterialAttributeItem(string objectId, string attribute)
        {
            // Id "1" is always accepted, and any id is accepted while no material id is stored.
            // Otherwise the id must equal the stored material id, ignoring case.
            if (!string.Equals(objectId, "1", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(_runtimeState.MaterialId)
                && !string.Equals(objectId, _runtimeState.MaterialId, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"未知 Material 对象：{objectId}。");
            }

            return attribute switch
            {
                "ID" or "MATERIALID" => SecsItem.Ascii(_runtimeState.MaterialId),
                "LOCATION" => SecsItem.Ascii(_runtimeState.MaterialLocation),
                "STATE" => SecsItem.Ascii(_runtimeState.MaterialState),
                "CARRIERID" => SecsItem.Ascii(_runtimeState.MaterialCarrierId),
                "SLOTMAP" => SecsItem.Ascii(_runtimeState.MaterialSlotMap),
                "SLOTTABLE" => SecsItem.List(_runtimeState.MaterialSlots.Select(SecsItem.Ascii).ToArray()),
                "SOURCE" => SecsItem.Ascii(_runtimeState.LastMaterialTrackingSource),
                "TRACKTIME" => SecsItem.Ascii(_runtimeState.LastMaterialTrackingTime?.ToString("yyyyMMddHHmmssff", CultureInfo.InvariantCulture) ?? string.Empty),
                _ => throw new InvalidDataException($"Material 对象不支持属性：{attribute}。")
            };
        }

        /// <summary>
        /// 创建报警对象属性值 Item。
        /// </summary>
        private SecsItem CreateAlarmAttributeItem(uint alarmId, string attribute)
        {
            if (!_modelRepository.TryGetAlarm(alarmId, out SecsGemAlarmModel alarm, _hostDynamicState))
            {
                throw new InvalidDataException($"未知 S14 报警对象：{alarmId}。");
            }

            return attribute switch
            {
                "ID" => SecsItem.U4(alarm.AlId),
                "CODE" => SecsItem.Binary([alarm.AlarmCode]),
                "NAME" => SecsItem.Ascii(alarm.Name),
                "TEXT" => SecsItem.Ascii(alarm.Text),
                "ENABLED" => SecsItem.Boolean(alarm.Enabled),
                "SET" => SecsItem.Boolean(alarm.IsSet),
                _ => throw new InvalidDataException($"报警对象不支持属性：{attribute}。")
            };
        }

        /// <summary>
        /// 获取对象类别的支持属性名列表。
        /// </summary>
        private static IReadOnlyList<string> GetObjectAttributeNames(string objectClass)
        {
            // These lists set reply order and the default attributes for F1, F7 and F13. Each name
            // must also appear in the matching builder switch, or a default request throws.
            return objectClass switch
            {
                "VARIABLE" or "VID" => ["ID", "NAME", "TYPE", "UNITS", "VALUE", "CATEGORY"],
                "EC" or "EQUIPMENT_CONSTANT" or "ECID" => ["ID", "NAME", "TYPE", "UNITS", "VALUE", "MIN", "MAX"],
                "REPORT" or "RPTID" => ["ID", "NAME", "VIDLIST"],
                "CEID" or "EVENT" or "COLLECTION_EVENT" => ["ID", "NAME", "ENABLED", "DATAID", "LINKEDREPORTS"],
                "ALID" or "ALARM" => ["ID", "CODE", "NAME", "TEXT", "ENABLED", "SET"],
                "CARRIER" => ["ID", "CARRIERID", "SLOTMAP", "STATE", "READSTATE", "READTIME", "LASTEVENT", "ACTIONSTATE", "LASTACTION", "ACTIONTIME"],
                "LOADPORT" => ["ID", "CARRIERID", "SLOTMAP", "STATE", "LASTEVENT", "ACTIONSTATE", "LASTACTION", "ACTIONTIME"],
                "MATERIAL" => ["ID", "MATERIALID", "LOCATION", "STATE", "CARRIERID", "SLOTMAP", "SLOTTABLE", "SOURCE", "TRACKTIME"],
                _ => throw new InvalidDataException($"不支持的 S14 对象类别：{objectClass}。")
            };
        }

        /// <summary>
        /// 规范化 OBJSPEC，纯数字默认按 VARIABLE 对象处理。
        /// </summary>
        private static string NormalizeObjectSpec(string objectSpec)
        {
            // Both a full-width colon and '?' become ':'. Text with no colon is prefixed
            // "VARIABLE:", so "CARRIER?1" becomes "CARRIER:1" and "7" becomes "VARIABLE:7".
            string normalized = objectSpec.Replace('：', ':').Replace('?', ':').Trim();
            if (string.IsNullOrWhiteSpace(normalized))
            {
                throw new InvalidDataException("S14 OBJSPEC 不能为空。");
            }

            return normalized.Contains(':', StringComparison.Ordinal) ? normalized : $"VARIABLE:{normalized}";
        }

        /// <summary>
        /// 拆分对象类别与对象标识。
        /// </summary>
        private static (string ObjectClass, string ObjectId) ParseObjectSpec(string objectSpec)
        {
            int colonIndex = objectSpec.IndexOf(':', StringComparison.Ordinal);
            // The spec is split at the first colon, so "A:B:C" has id "B:C". A colon at the start
            // or end, as in ":5" or "EC:", is rejected.
            if (colonIndex <= 0 || colonIndex == objectSpec.Length - 1)
            {
                throw new InvalidDataException($"S14 OBJSPEC 格式无效：{objectSpec}。");
            }

            return (objectSpec[..colonIndex].Trim().ToUpperInvariant(), objectSpec[(colonIndex + 1)..].Trim());
        }

        /// <summary>
        /// 解析对象标识数字文本。
        /// </summary>
        private static uint ParseObjectId(string value)
        {
            // The integer style allows surrounding whitespace and a leading sign, but a negative
            // or over-large value throws OverflowException and non-digits throw FormatException.
            return uint.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts an item to text for spec and id parsing. ASCII data is decoded directly, while
        /// other non-empty data becomes hyphen-separated hex pairs, so bytes 0A FF give "0A-FF".
        /// Lists are flattened recursively and joined with ", ", and an empty non-list item gives
        /// an empty string.
        /// </summary>
        private static string FormatSecsValue(SecsItem item)
        {
            if (item.DataType == SecsDataType.Ascii)
            {
                return Encoding.ASCII.GetString(item.Data.Span);
            }

            if (item.Data.Length > 0)
            {
                return BitConverter.ToString(item.Data.ToArray());
            }

            return item.IsList ? string.Join(", ", item.Items.Select(FormatSecsValue)) : string.Empty;
        }
    }
}
