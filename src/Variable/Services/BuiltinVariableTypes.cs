/*
 * Fills a variable type registry with the core set: five categories (Basic, Vision, Motion,
 * FlowControl, Other), five basic-data types and fifteen vision types, each tied to one VarType
 * member. RegisterAll adds the categories first and then the two type groups. Both type helpers
 * build the same descriptor shape and differ only in the category they set. Every descriptor gets
 * the same owner id.
 */
using System;
using BRAVANIA.Variable.Abstractions;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Variable.Services;

/// <summary>内置变量类型注册：基本数据与视觉（与现有 VarType 1:1 对齐）。</summary>
public static class BuiltinVariableTypes
{
    /// <summary>
    /// Owner id written on every descriptor registered here.
    /// </summary>
    private const string CoreOwner = "Core";

    public static void RegisterAll(IVariableTypeRegistry registry)
    {
        // Motion and FlowControl are added as categories, but no type here is filed under them, so
        // they show in category lists with no built-in items.
        RegisterCategories(registry);

        // Sort orders step by 10. The registry sorts all types by SortOrder and then by id, so
        // basic types (0–40) list before vision types (100–240), and a type given 15 would land
        // between bool and int.
        RegisterBasic(registry, "string", VarType.String, "字符串", 0);
        RegisterBasic(registry, "bool", VarType.Bool, "布尔", 10);
        RegisterBasic(registry, "int", VarType.Int, "整数", 20);
        RegisterBasic(registry, "long", VarType.Long, "长整数", 30);
        RegisterBasic(registry, "double", VarType.Double, "浮点数", 40);

        RegisterVision(registry, "image", VarType.Image, "图像", 100);
        RegisterVision(registry, "region", VarType.Region, "区域", 110);
        RegisterVision(registry, "visionPoint", VarType.VisionPoint, "点", 120);
        RegisterVision(registry, "visionRect", VarType.VisionRect, "矩形", 130);
        RegisterVision(registry, "visionCircle", VarType.VisionCircle, "圆", 140);
        RegisterVision(registry, "visionRotatedRect", VarType.VisionRotatedRect, "旋转矩形", 150);
        RegisterVision(registry, "matchResult", VarType.MatchResult, "匹配结果", 160);
        RegisterVision(registry, "multiMatchResult", VarType.MultiMatchResult, "多目标匹配", 170);
        RegisterVision(registry, "lineResult", VarType.LineResult, "直线结果", 180);
        RegisterVision(registry, "circleResult", VarType.CircleResult, "圆测量结果", 190);
        RegisterVision(registry, "ellipseResult", VarType.EllipseResult, "椭圆结果", 200);
        RegisterVision(registry, "distanceResult", VarType.DistanceResult, "距离结果", 210);
        RegisterVision(registry, "ocrResult", VarType.OcrResult, "OCR 结果", 220);
        RegisterVision(registry, "barcodeResult", VarType.BarcodeResult, "条码结果", 230);
        RegisterVision(registry, "multiBarcodeResult", VarType.MultiBarcodeResult, "多条码结果", 240);
    }

    private static void RegisterCategories(IVariableTypeRegistry registry)
    {
        registry.RegisterCategory(new VariableTypeCategoryInfo { CategoryId = VariableTypeCategoryIds.Basic, DisplayName = "基本数据", SortOrder = 0 });
        registry.RegisterCategory(new VariableTypeCategoryInfo { CategoryId = VariableTypeCategoryIds.Vision, DisplayName = "视觉", SortOrder = 10 });
        registry.RegisterCategory(new VariableTypeCategoryInfo { CategoryId = VariableTypeCategoryIds.Motion, DisplayName = "运控", SortOrder = 20 });
        registry.RegisterCategory(new VariableTypeCategoryInfo { CategoryId = VariableTypeCategoryIds.FlowControl, DisplayName = "流程控制", SortOrder = 30 });
        // Other gets 100 so it sorts after the rest; VariableTypeRegistry also files types with a
        // blank category under it.
        registry.RegisterCategory(new VariableTypeCategoryInfo { CategoryId = VariableTypeCategoryIds.Other, DisplayName = "其它", SortOrder = 100 });
    }

    /// <summary>
    /// Builds a Basic-category descriptor. With VariableTypeRegistry, an id that is already
    /// registered, compared case-insensitively after trimming, is replaced by it.
    /// </summary>
    private static void RegisterBasic(IVariableTypeRegistry registry, string typeId, VarType varType, string displayName, int sortOrder)
    {
        registry.Register(new VariableTypeDescriptor
        {
            TypeId = typeId,
            VarType = varType,
            DisplayName = displayName,
            Category = VariableTypeCategoryIds.Basic,
            SortOrder = sortOrder,
            OwnerPluginId = CoreOwner
        });
    }

    /// <summary>
    /// Same shape as RegisterBasic, but the descriptor is filed under the Vision category.
    /// </summary>
    private static void RegisterVision(IVariableTypeRegistry registry, string typeId, VarType varType, string displayName, int sortOrder)
    {
        registry.Register(new VariableTypeDescriptor
        {
            TypeId = typeId,
            VarType = varType,
            DisplayName = displayName,
            Category = VariableTypeCategoryIds.Vision,
            SortOrder = sortOrder,
            OwnerPluginId = CoreOwner
        });
    }
}
