/*
 * Fills XAML FlowDocument print templates by plain string replacement of #{...} placeholders. The
 * templates themselves are held in the class fields. A caller picks a template string and passes
 * it through several Make* methods, each of which replaces its own set of tokens and returns a new
 * string. The caller must keep each result, because the input string is never changed. The methods
 * also read shared state at call time: print settings come from PrintConfig, and tenant address
 * and phones come from TenantInfoCache.TenantInfo. Inserted values are not escaped again by the
 * replacement itself, so every text value is passed through SecurityElement.Escape before it goes
 * in; otherwise a '<' or '&' in a name would break the XML. A token that no call replaces stays in
 * the output as literal text, and a token inside an attribute, such as FontSize='#{FontSize}',
 * must be replaced before the markup holds a valid value there.
 */
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.gh.model;
using RenlaDex.print.model;
using RenlaDex.sz.model;
using System;
using System.Security;
using System.Text;

namespace RenlaDex.print.utils {
    /// <summary>
    /// Static field initializers run in textual order, so SignatureAreaWide and
    /// TenantInfoBottomWide must stay declared above the readonly wide templates that concatenate
    /// them. If they were moved below, they would still be null at that moment and would join in as
    /// empty text. Those readonly templates copy the fragment text once, so assigning
    /// TenantInfoBottomWide later does not change them. The wide templates fix ColumnWidth at 743
    /// and FontSize at 15 and have no #{ColumnWidth} or #{FontSize} token, so MakeFlowDocument
    /// leaves their layout as it is. GhHsTransportTemplateWide has no FlowDocument root, and its
    /// StaticResource BorderedTable1 only resolves inside a document that defines that style.
    /// </summary>
    public static class GhPrintTemplate {
        #region 各种属性

        /// <summary>
        /// 消费列表表格行高
        /// </summary>
        public const double TableRowHeight = 24.11;

        /// <summary>
        /// 单据基础高度，除了table表格内的内容
        /// </summary>
        public const double GhBaseHeight = 172.21;

        /// <summary>
        /// 核算核对单据基础高度
        /// </summary>
        public const double HsBaseHeight = 148.1;

        /// <summary>
        /// 空间变大的签字区域html
        /// </summary>
        private static string SignatureAreaWide = @"                    <Table Margin='0'>
                        <TableRowGroup>
                            <TableRow>
                                <TableCell>
                                    <Paragraph>负责人:</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph>客户签字:</Paragraph>
                                </TableCell>
                            </TableRow>
                        </TableRowGroup>
                    </Table>
";

        /// <summary>
        /// 空间变大的商家联系方式html
        /// </summary>
        public static string TenantInfoBottomWide = @"    <Table FontSize='12' Margin='0' Padding='0'>
        <Table.Columns>
            <TableColumn Width='400' />
            <TableColumn Width='340' />
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell>
                    <Paragraph>地址:#{TenantAddress}</Paragraph>
                </TableCell>
                <TableCell>
                    <Paragraph TextAlignment='Right'>电话:#{TenantPhone}</Paragraph>
                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
";

        /// <summary>
        /// 表格宽度设置
        /// </summary>
        public static string TableColumnWithGrossRow = @"                        <Table.Columns>
                            <TableColumn Width='0.7*' />
                            <TableColumn Width='0.6*' />
                            <TableColumn Width='0.6*' />
                            <TableColumn Width='1*' />
                            <TableColumn Width='0.4*' />
                        </Table.Columns>
";

        /// <summary>
        /// 表格宽度设置，2021-09-02新版
        /// </summary>
        public static string TableColumnWithWeightRow = @"                        <Table.Columns>
                            <TableColumn Width='1*' />
                            <TableColumn Width='1.5*' />
                            <TableColumn Width='2*' />
                        </Table.Columns>
";

        /// <summary>
        /// 消费清单展示-带皮毛重的表头html
        /// </summary>
        public static string TableHeadWithGrossRow = @"                            <TableRow FontWeight='Bold'>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>商品名称</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>皮重</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>毛重</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>净重</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>价格</Paragraph>
                                </TableCell>
                            </TableRow>
";

        /// <summary>
        /// 消费清单展示-带数量的表头html
        /// </summary>
        public static string TableHeadWithWeightRow = @"                            <TableRow FontWeight='Bold'>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>商品名称</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>数量</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>价格</Paragraph>
                                </TableCell>
                            </TableRow>
";

        /// <summary>
        /// 专用单据模板
        /// </summary>
        public static string GhTemplate = @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
              FontFamily='宋体' FontSize='#{FontSize}' ColumnWidth='#{ColumnWidth}'
              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding=""0 0 0 0"">
    <FlowDocument.Resources>
        <Style TargetType='TableCell'>
            <Setter Property=""Padding"" Value=""0"" />
        </Style>
        <Style TargetType='Table'>
            <Setter Property=""Margin"" Value=""0"" />
            <Setter Property=""Padding"" Value=""0"" />
            <Setter Property=""CellSpacing"" Value=""0"" />
        </Style>
        <Style TargetType=""Paragraph"">
            <Setter Property=""Margin"" Value=""0"" />
            <Setter Property=""Padding"" Value=""0"" />
        </Style>
    </FlowDocument.Resources>
    <Table>
        <Table.Columns>
            <TableColumn Width=""#{ColumnWidth}""></TableColumn>
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell>
    <Paragraph TextAlignment=""Center"">#{TenantName}</Paragraph>
    <Paragraph Margin='0 5'>序号:No.<Run FontSize='#{FontSizeLarge}'>#{KdPx}</Run>-#{VipPx}<LineBreak />时间:#{CreatedTime}<LineBreak />职员:#{EmployeeInfo}<LineBreak />买方:<Run FontSize='#{FontSizeLarge}'>#{VipName}</Run><LineBreak />卖方:<Run FontSize='#{FontSizeLarge}'>#{SellerName}</Run></Paragraph>
          #{KdInfo}
          #{CzInfo}
          #{FkInfo}
    #{TenantInfoRow}
                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
</FlowDocument>
";

        /// <summary>
        /// 专用单据模板-对于空间宽度无限制
        /// </summary>
        public static readonly string GhTemplateWide = @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
              ColumnWidth='743' FontSize='15' FontFamily='宋体'
              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0' >
    <FlowDocument.Resources>
        <Style TargetType='Table' x:Key='BorderedTable1'>
            <Setter Property='CellSpacing' Value='0' />
            <Setter Property='BorderThickness' Value='1' />
            <Setter Property='BorderBrush' Value='#666' />
        </Style>
        <Style TargetType='Table' x:Key='BorderedTable'>
            <Setter Property='CellSpacing' Value='0' />
            <Setter Property='BorderThickness' Value='1 1 0 0' />
            <Setter Property='BorderBrush' Value='#000' />
        </Style>
        <Style TargetType='TableCell' x:Key='BorderedCell'>
            <Setter Property='BorderThickness' Value='0 0 1 1' />
            <Setter Property='BorderBrush' Value='#000' />
            <Setter Property='Padding' Value='3' />
        </Style>
    </FlowDocument.Resources>
    <Table Style='{StaticResource BorderedTable1}' Margin='0'>
        <Table.Columns>
            <TableColumn Width='743' />
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell Padding='25 5 25 5'>
                    <Paragraph FontSize='20' TextAlignment='Center'>
                        #{TenantName}
                    </Paragraph>
                 
                    <Table FontSize='12' Margin='0 5 0 5'>
                        <Table.Columns>
                            <TableColumn Width='232' />
                            <TableColumn Width='200' />
                            <TableColumn Width='Auto' />
                        </Table.Columns>
                        <TableRowGroup>
                            <TableRow>
                                <TableCell>
                                    <Paragraph>#{OrderTitle}<Run FontSize='20'>#{KdPx}</Run>-#{VipPx}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph Padding='0 8 0 0'>#{EmployeeInfo}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph Padding='0 8 0 0' TextAlignment='Right'>#{CreatedTime}</Paragraph>
                                </TableCell>
                            </TableRow>
                            <TableRow>
                                <TableCell>
                                    <Paragraph>#{Seller}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph>#{VipName}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph TextAlignment='Right'>#{PrintTime}</Paragraph>
                                </TableCell>
                            </TableRow>
                        </TableRowGroup>
                    </Table>
                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>
                            #{tableColumnsWidthRow}                        <TableRowGroup>
                            #{TableHeadRow}                            #{KdInfoRow}                            #{FkInfoRow}                            #{DescriptionRow}                        </TableRowGroup>
                    </Table>
" + SignatureAreaWide + @"                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
" + TenantInfoBottomWide + @"</FlowDocument>
";

        /// <summary>
        /// 核算核对专用单据模板
        /// </summary>
        public static string GhHsTemplate = @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
              FontFamily='宋体' FontSize='#{FontSize}' ColumnWidth='#{ColumnWidth}'
              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding=""0 0 0 0"">
    <FlowDocument.Resources>
        <Style TargetType='TableCell'>
            <Setter Property=""Padding"" Value=""0"" />
        </Style>
        <Style TargetType='Table'>
            <Setter Property=""Margin"" Value=""0"" />
            <Setter Property=""Padding"" Value=""0"" />
            <Setter Property=""CellSpacing"" Value=""0"" />
        </Style>
        <Style TargetType=""Paragraph"">
            <Setter Property=""Margin"" Value=""0"" />
            <Setter Property=""Padding"" Value=""0"" />
        </Style>
    </FlowDocument.Resources>
    <Table>
        <Table.Columns>
            <TableColumn Width=""#{ColumnWidth}""></TableColumn>
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell>
                #{HsXq}                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
</FlowDocument>
";

        /// <summary>
        /// 专用托运模板
        /// </summary>
        public static string ShHsTransportTemplate = @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
              FontFamily='宋体' FontSize='#{FontSize}' ColumnWidth='#{ColumnWidth}'
              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding=""0 0 0 0"">
    <FlowDocument.Resources>
        <Style TargetType='TableCell'>
            <Setter Property=""Padding"" Value=""0"" />
        </Style>
        <Style TargetType='Table'>
            <Setter Property=""Margin"" Value=""0"" />
            <Setter Property=""Padding"" Value=""0"" />
            <Setter Property=""CellSpacing"" Value=""0"" />
        </Style>
        <Style TargetType=""Paragraph"">
            <Setter Property=""Margin"" Value=""0"" />
            <Setter Property=""Padding"" Value=""0"" />
        </Style>
    </FlowDocument.Resources>
    <Table>
        <Table.Columns>
            <TableColumn Width=""#{ColumnWidth}""></TableColumn>
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell>
    <Paragraph TextAlignment=""Center"">托运交接信息</Paragraph>
    #{TransportInfo}
    #{TenantInfoRow}
                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
</FlowDocument>
";

        /// <summary>
        /// 核算核对专用详情模板
        /// </summary>
        public static string GhHsXqTemplate = @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
              FontFamily='宋体' FontSize='#{FontSize}' ColumnWidth='#{ColumnWidth}'
              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding=""0 0 0 0"">
    <FlowDocument.Resources>
        <Style TargetType='TableCell'>
            <Setter Property=""Padding"" Value=""0"" />
        </Style>
        <Style TargetType='Table'>
            <Setter Property=""Margin"" Value=""0"" />
            <Setter Property=""Padding"" Value=""0"" />
            <Setter Property=""CellSpacing"" Value=""0"" />
        </Style>
        <Style TargetType=""Paragraph"">
            <Setter Property=""Margin"" Value=""0"" />
            <Setter Property=""Padding"" Value=""0"" />
        </Style>
    </FlowDocument.Resources>
    <Table>
        <Table.Columns>
            <TableColumn Width=""#{ColumnWidth}""></TableColumn>
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell>
    <Paragraph TextAlignment=""Center"">核算核对收货单据</Paragraph>
    <Paragraph Margin='0 2 0 0'>时间:#{CreatedTime}<LineBreak />客户:#{VipName}<LineBreak />批次:#{BatchCode}</Paragraph>
    #{ShXq}
    #{TenantInfoRow}
                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
</FlowDocument>
";

        /// <summary>
        /// 核算核对专用单据模板,空间变大
        /// </summary>
        public static readonly string GhHsTemplateWide = @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
              ColumnWidth='743' FontSize='15' FontFamily='宋体'
              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0'>
    <FlowDocument.Resources>
        <Style TargetType='Table' x:Key='BorderedTable1'>
            <Setter Property='CellSpacing' Value='0'/>
            <Setter Property='BorderThickness' Value='1'/>
            <Setter Property='BorderBrush' Value='#666'/>
        </Style>
        <Style TargetType='Table' x:Key='BorderedTable'>
            <Setter Property='CellSpacing' Value='0'/>
            <Setter Property='BorderThickness' Value='1 1 0 0'/>
            <Setter Property='BorderBrush' Value='#000'/>
        </Style>
        <Style TargetType='TableCell' x:Key='BorderedCell'>
            <Setter Property='BorderThickness' Value='0 0 1 1'/>
            <Setter Property='BorderBrush' Value='#000'/>
            <Setter Property='Padding' Value='3'/>
        </Style>
    </FlowDocument.Resources>
    <Table Style='{StaticResource BorderedTable1}' Margin='0'>
        <Table.Columns>
            <TableColumn Width='743'/>
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell Padding='25 5 25 5'>
                    <Paragraph FontSize='20' TextAlignment='Center'>
                        #{TenantName}
                    </Paragraph>
                    <Table FontSize='12' Margin='0 5 0 5'>
                        <Table.Columns>
                            <TableColumn Width='232'/>
                            <TableColumn Width='200'/>
                            <TableColumn Width='Auto'/>
                        </Table.Columns>
                        <TableRowGroup>
                            <TableRow>
                                <TableCell>
                                    <Paragraph>客户:#{VipInfo}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph xml:space='preserve'>职员:#{EmployeeInfo}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph TextAlignment='Right'>录入时间:#{CreatedTime}</Paragraph>
                                </TableCell>
                            </TableRow>
                            <TableRow>
                                <TableCell>
                                    <Paragraph>批次:#{BatchCode}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph>单号:#{OrderCode}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph TextAlignment='Right'>打印时间:#{PrintTime}</Paragraph>
                                </TableCell>
                            </TableRow>
                            #{CarNoInfoRow}
                        </TableRowGroup>
                    </Table>
                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>
                        <TableRowGroup>
                            <TableRow FontWeight='Bold'>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>商品名称</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>数量</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>单价</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>金额</Paragraph>
                                </TableCell>
                            </TableRow>
                            #{ProductListRow}
                        </TableRowGroup>
                    </Table>
" + SignatureAreaWide + @"                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
" + TenantInfoBottomWide + @"#{TransportInfo}</FlowDocument>";

        /// <summary>
        /// 核算核对托运模板,空间变大
        /// </summary>
        public static readonly string GhHsTransportTemplateWide = @"    <Table Margin='#{MarginTop}' Style='{StaticResource BorderedTable1}'>
        <Table.Columns>
            <TableColumn Width='743'/>
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell Padding='25 5 25 5'>
                    <Paragraph FontSize='20' TextAlignment='Center'>
                        托运交接信息
                    </Paragraph>
                    <Paragraph FontSize='13' TextAlignment='Center' Margin='0 5'>
                        开单时间:#{CreatedTime}
                    </Paragraph>
                    <Table Margin='0 10 0 5' BorderThickness='0 0 0 1' BorderBrush='#666'>
                        <Table.Columns>
                            <TableColumn/>
                            <TableColumn/>
                        </Table.Columns>
                        <TableRowGroup>
                            <TableRow>
                                <TableCell>
                                    <Paragraph BorderThickness='0 0 1 0' BorderBrush='#666' Margin='0 0 5 0'>                                      运输车号:#{CarNo}<LineBreak/>                                      司机手机:#{CarPhone}<LineBreak/>
                                      运输单价:#{TransportUnitFee}<LineBreak/>
                                      单据附件:#{AttachmentUrl}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph>                                      接货人:#{Receiver}<LineBreak/>                                      手机:#{ReceiverPhone}<LineBreak/>
                                      备注:#{Description}</Paragraph>
                                </TableCell>
                            </TableRow>
                        </TableRowGroup>
                    </Table>
" + SignatureAreaWide + @"                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
" + TenantInfoBottomWide;

        /// <summary>
        /// 专用结算模板
        /// </summary>
        public static string JsTemplate = @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
              FontFamily='宋体' FontSize='#{FontSize}' ColumnWidth='#{ColumnWidth}'
              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding=""0 0 0 0"">
    <FlowDocument.Resources>
        <Style TargetType='TableCell'>
            <Setter Property=""Padding"" Value=""0"" />
        </Style>
        <Style TargetType='Table'>
            <Setter Property=""Margin"" Value=""0"" />
            <Setter Property=""Padding"" Value=""0"" />
            <Setter Property=""CellSpacing"" Value=""0"" />
        </Style>
        <Style TargetType=""Paragraph"">
            <Setter Property=""Margin"" Value=""0"" />
            <Setter Property=""Padding"" Value=""0"" />
        </Style>
    </FlowDocument.Resources>
    <Table>
        <Table.Columns>
            <TableColumn Width=""#{ColumnWidth}""></TableColumn>
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell>
    <Paragraph TextAlignment=""Center"">#{TenantName}</Paragraph>
    <Paragraph Margin='0 2 0 0'>#{TitleInfo}</Paragraph>
    #{JsInfo}
    #{VipInfoRow}
    #{TenantInfoRow}
                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
</FlowDocument>
";

        /// <summary>
        /// 专用平打收支模板 2021-09-02新版
        /// </summary>
        public static readonly string SzTemplateWide = @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
              ColumnWidth='743' FontSize='15' FontFamily='宋体'
              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0'>
    <FlowDocument.Resources>
        <Style TargetType='Table' x:Key='BorderedTable1'>
            <Setter Property='CellSpacing' Value='0' />
            <Setter Property='BorderThickness' Value='1' />
            <Setter Property='BorderBrush' Value='#666' />
        </Style>
        <Style TargetType='Table' x:Key='BorderedTable'>
            <Setter Property='CellSpacing' Value='0' />
            <Setter Property='BorderThickness' Value='1 1 0 0' />
            <Setter Property='BorderBrush' Value='#000' />
        </Style>
        <Style TargetType='TableCell' x:Key='BorderedCell'>
            <Setter Property='BorderThickness' Value='0 0 1 1' />
            <Setter Property='BorderBrush' Value='#000' />
            <Setter Property='Padding' Value='3 6 3 6' />
        </Style>
    </FlowDocument.Resources>
    <Table Style='{StaticResource BorderedTable1}' Margin='0'>
        <Table.Columns>
            <TableColumn Width='743' />
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell Padding='25 5 25 5'>
                    <Paragraph FontSize='20' TextAlignment='Center'>
                        #{TenantName}
                    </Paragraph>
                 
                    <Table FontSize='12' Margin='0 5 0 5'>
                        <Table.Columns>
                            <TableColumn Width='232' />
                            <TableColumn Width='200' />
                            <TableColumn Width='Auto' />
                        </Table.Columns>
                        <TableRowGroup>
                            <TableRow>
                                <TableCell>
                                    <Paragraph xml:space='preserve'>#{VipInfo}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph xml:space='preserve'>#{BatchCode}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph TextAlignment='Right'>#{CreatedTime}</Paragraph>
                                </TableCell>
                            </TableRow>
                            <TableRow>
                                <TableCell>
                                    <Paragraph>#{EmployeeInfo}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph>#{OrderCode}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph TextAlignment='Right'>#{PrintTime}</Paragraph>
                                </TableCell>
                            </TableRow>
                        </TableRowGroup>
                    </Table>
                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>
                        <Table.Columns>
                            <TableColumn Width='150' />
                            <TableColumn Width='271' />
                            <TableColumn Width='Auto' />
                        </Table.Columns>
                        <TableRowGroup>
                             #{SzRow}                             #{DescriptionRow}                        </TableRowGroup>
                    </Table>
" + SignatureAreaWide + @"                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
" + TenantInfoBottomWide + @"</FlowDocument>
";

        /// <summary>
        /// 专用平打结算模板 2021-09-02新版
        /// </summary>
        public static readonly string JsTemplateWide = @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
              ColumnWidth='743' FontSize='15' FontFamily='宋体'
              xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' PagePadding='0'>
    <FlowDocument.Resources>
        <Style TargetType='Table' x:Key='BorderedTable1'>
            <Setter Property='CellSpacing' Value='0' />
            <Setter Property='BorderThickness' Value='1' />
            <Setter Property='BorderBrush' Value='#666' />
        </Style>
        <Style TargetType='Table' x:Key='BorderedTable'>
            <Setter Property='CellSpacing' Value='0' />
            <Setter Property='BorderThickness' Value='1 1 0 0' />
            <Setter Property='BorderBrush' Value='#000' />
        </Style>
        <Style TargetType='TableCell' x:Key='BorderedCell'>
            <Setter Property='BorderThickness' Value='0 0 1 1' />
            <Setter Property='BorderBrush' Value='#000' />
            <Setter Property='Padding' Value='3 6 3 6' />
        </Style>
    </FlowDocument.Resources>
    <Table Style='{StaticResource BorderedTable1}' Margin='0'>
        <Table.Columns>
            <TableColumn Width='743' />
        </Table.Columns>
        <TableRowGroup>
            <TableRow>
                <TableCell Padding='25 5 25 5'>
                    <Paragraph FontSize='20' TextAlignment='Center'>
                        #{TenantName}
                    </Paragraph>
                 
                    <Table FontSize='12' Margin='0 5 0 5'>
                        <Table.Columns>
                            <TableColumn Width='232' />
                            <TableColumn Width='200' />
                            <TableColumn Width='Auto' />
                        </Table.Columns>
                        <TableRowGroup>
                            <TableRow>
                                <TableCell>
                                    <Paragraph>#{VipInfo}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph xml:space='preserve'>#{VipMobilePhone}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph TextAlignment='Right'>#{CreatedTime}</Paragraph>
                                </TableCell>
                            </TableRow>
                            <TableRow>
                                <TableCell>
                                    <Paragraph>#{EmployeeInfo}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph>#{OrderCode}</Paragraph>
                                </TableCell>
                                <TableCell>
                                    <Paragraph TextAlignment='Right'>#{PrintTime}</Paragraph>
                                </TableCell>
                            </TableRow>
                        </TableRowGroup>
                    </Table>
                    <Table Style='{StaticResource BorderedTable}' Margin='0 0 0 0'>
                        <Table.Columns>
                            <TableColumn Width='150' />
                            <TableColumn Width='260' />
                            <TableColumn Width='Auto' />
                        </Table.Columns>
                        <TableRowGroup>
                             #{JsRow}                             #{DescriptionRow}                        </TableRowGroup>
                    </Table>
" + SignatureAreaWide + @"                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
" + TenantInfoBottomWide + @"</FlowDocument>
";

        #endregion 各种属性

        /// <summary>
        /// 格式化template的商家信息相关，目前用到的是宽屏幕模板
        /// </summary>
        /// <param name="template">模板</param>
        /// <param name="width">空间宽度</param>
        public static string MakeTenantInfo(string template, double width) {
            // Fills only the #{TenantAddress} and #{TenantPhone} tokens, which the wide templates
            // get from TenantInfoBottomWide. The phone shown is the cached TelPhone, never
            // MobilePhone. Both values are escaped because they land in Paragraph text. The result
            // depends only on the template and the cache; width does not enter into it.
            return template.Replace("#{TenantAddress}", SecurityElement.Escape(TenantInfoCache.TenantInfo.Address))
                .Replace("#{TenantPhone}", SecurityElement.Escape(TenantInfoCache.TenantInfo.TelPhone));
        }

        /// <summary>
        /// 格式化template的备注及作废信息,目前用到的是宽屏幕模板
        /// </summary>
        /// <param name="template">模板</param>
        /// <param name="bz">备注</param>
        /// <param name="zfbz">作废信息</param>
        /// <param name="columnSize">colspan,表大小</param>
        public static string MakeBzWide(string template, string bz, string zfbz, double columnSize) {
            // A null or whitespace-only remark is normalised to "", so the later concatenation
            // never sees null and no stray spaces reach the preserved paragraph.
            if (string.IsNullOrWhiteSpace(bz)) {
                bz = "";
            }
            // The void note is appended only when it has visible text, so passing null, as
            // MakeSzOrderContentWide does for orders that are not void, adds nothing. Example: bz
            // "" and zfbz "X" give " 作废:X". The leading space survives because the target
            // Paragraph uses xml:space='preserve'.
            if (!string.IsNullOrWhiteSpace(zfbz)) {
                bz = bz + " 作废:" + zfbz;
            }
            // columnSize is turned into text for ColumnSpan, so 3 becomes "3". It must equal the
            // number of columns in the target table, or the remark cell will not span the full
            // width. The remark and the void note arrive as XAML text (escaped by the callers, the
            // void note with its &#xa0; entities), so they are inserted as they are.
            template = template.Replace("#{DescriptionRow}", @"<TableRow >
                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='" + columnSize + @"'>
                                    <Paragraph xml:space='preserve'>备注:" + bz + @"</Paragraph>
                                </TableCell>
                            </TableRow>
");
            // Only the first pass can fill the row. After it, #{DescriptionRow} is gone, so
            // calling this again on the same string changes nothing.
            return template;
        }

        /// <summary>
        /// 格式化template的结算/采购/收款单据
        /// </summary>
        /// <param name="template">模板</param>
        /// <param name="szOrder">结算数据</param>
        /// <param name="isDirectly">是否直接打印,不会弹窗确认</param>
        public static string MakeSzTitle(string template, SzOrder szOrder, bool isDirectly) {
            // True only when PrintState equals the void constant for payment orders. It is passed
            // on so PrintUtils.MakePrintTime can use the rejected time. MakeSzOrderContentWide
            // repeats the same test to decide whether a void note is printed.
            bool isRejected = szOrder.PrintState == PrintStateConstants.PrintStateSzZf && szOrder.PrintState.HasValue;
            // Each token gets its label and value together, so a template cell holds only the bare
            // token. An empty BatchCode yields "" rather than a label with nothing after it. The
            // spaces inside "批    次" are kept only because SzTemplateWide's BatchCode paragraph
            // sets xml:space='preserve'. A null CreatedTime prints as default(DateTime),
            // "0001-01-01 00:00:00". Only these six tokens are filled; #{TenantName}, and
            // #{VipMobilePhone} in JsTemplateWide, are left to other callers.
            return template.Replace("#{EmployeeInfo}", "职员:" + SecurityElement.Escape(szOrder.EmployeeName))
                .Replace("#{BatchCode}", string.IsNullOrWhiteSpace(szOrder.BatchCode) ? "" : "批    次:" + SecurityElement.Escape(szOrder.BatchCode))
                .Replace("#{CreatedTime}", "录入时间:" + (szOrder.CreatedTime ?? default(DateTime)).ToString("yyyy-MM-dd HH:mm:ss"))
                .Replace("#{VipInfo}", "客户:" + SecurityElement.Escape(szOrder.VipName))
                .Replace("#{OrderCode}", "单据编号:" + SecurityElement.Escape(szOrder.SzCode))
                .Replace("#{PrintTime}", "打印时间:" + PrintUtils.MakePrintTime(isDirectly, szOrder.CreatedTime ?? default(DateTime),
                isRejected, szOrder.RejectedTime ?? default(DateTime)));
        }

        /// <summary>
        /// 格式化结算模板表格内容
        /// </summary>
        /// <param name="template">模板</param>
        /// <param name="szOrder">结算数据</param>
        public static string MakeSzOrderContentWide(string template, SzOrder szOrder) {
            // Math.Abs drops the sign, so a PayMoney of -120.5 is rounded from 120.5 and no minus
            // ever prints. A null amount becomes 0. The same rounded string feeds both the figure
            // after ￥ and the Dx.MoneyToUpper call, so the two cells come from one value.
            string moneyXx = MathCalculateUtil.RoundAsStringWithDecimalExactly(Math.Abs(szOrder.PayMoney ?? 0), 2);
            // Builds three rows for a three-column table. The label cell plus ColumnSpan='2' fills
            // the name and payment-method rows, while the amount row uses three separate cells.
            // This matches the 150/271/Auto columns of SzTemplateWide. SzTypeName and ZFFS are
            // escaped because they become Paragraph content.
            string szRow = @"<TableRow>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>支出名称</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>
                                    <Paragraph TextAlignment='Center'>" + SecurityElement.Escape(szOrder.SzTypeName) + @"</Paragraph>
                                </TableCell>
                            </TableRow>
<TableRow>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>金额</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>￥" + moneyXx + @"</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>" + Dx.MoneyToUpper(moneyXx) + @"</Paragraph>
                                </TableCell>
                            </TableRow>
<TableRow>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>支付方式</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>
                                    <Paragraph TextAlignment='Center'>" + SecurityElement.Escape(szOrder.ZFFS) + @"</Paragraph>
                                </TableCell>
                            </TableRow>
";
            // Must run before MakeBzWide's output is relied on, though the order between the two
            // tokens does not matter, since #{SzRow} and #{DescriptionRow} are separate.
            template = template.Replace("#{SzRow}", szRow);
            // The description is escaped here because MakeBzWide inserts its text as it is. The
            // void note comes from PrintUtils.MakeZfBz only for void orders; otherwise null is
            // passed and no note is added. The last argument, 3, is the column count of the amount
            // row, so the remark spans the whole table.
            return MakeBzWide(template, SecurityElement.Escape(szOrder.Description),
                szOrder.PrintState == PrintStateConstants.PrintStateSzZf && szOrder.PrintState.HasValue
                    ? PrintUtils.MakeZfBz(szOrder.RejectedTime ?? default(DateTime), szOrder.RejectedDesc) : null, 3);
        }

        /// <summary>
        /// format所有模板里的商家信息地址电话
        /// </summary>
        /// /// <param name="template">模板</param>
        public static string MakeTenantInfo(string template) {
            // Each setting hides its line unless it is blank or "1"; blank or "1" means the line
            // is shown. Unlike the two-argument overload, this fills the #{TenantInfoRow} token
            // used by the narrow templates.
            string address = PrintConfig.Get("print_tenant_address");
            string mobilePhone = PrintConfig.Get("print_tenant_mobile_phone");
            string telephone = PrintConfig.Get("print_tenant_telephone");
            // The block runs when at least one line is to be shown. Example: address "0", mobile
            // phone "" and telephone "1" show the mobile and telephone lines and skip the address.
            // Only when all three settings hide their lines is the token replaced by "", so no
            // empty bordered paragraph is printed.
            if (!(!string.IsNullOrWhiteSpace(address) && address != "1"
                   && !string.IsNullOrWhiteSpace(mobilePhone) && mobilePhone != "1"
                   && !string.IsNullOrWhiteSpace(telephone) && telephone != "1")) {
                // Read once, after the decision to print, so the cache is not touched when every
                // line is hidden.
                var tenantInfo = TenantInfoCache.TenantInfo;
                // The top border and the 5-unit margin and padding draw a rule separating the
                // contact lines from the slip content above.
                StringBuilder sb = new StringBuilder("<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>");
                // The two flags record what has already been written, so a LineBreak goes only
                // between lines and never before the first one.
                bool hasMobilePhone = false, hasTelephone = false;
                // Same test as above, repeated per line, so each setting controls its own line
                // independently of the others.
                if (string.IsNullOrWhiteSpace(mobilePhone) || mobilePhone == "1") {
                    hasMobilePhone = true;
                    sb.Append("手机:").Append(SecurityElement.Escape(tenantInfo.MobilePhone));
                }
                // A break is added only if the mobile line was written, so a telephone-only
                // paragraph starts without an empty line.
                if (string.IsNullOrWhiteSpace(telephone) || telephone == "1") {
                    if (hasMobilePhone) {
                        sb.Append("<LineBreak/>");
                    }
                    hasTelephone = true;
                    sb.Append("电话:").Append(SecurityElement.Escape(tenantInfo.TelPhone));
                }
                // The address comes last and needs a break if either phone line came before it;
                // with both phones hidden it starts the paragraph directly.
                if (string.IsNullOrWhiteSpace(address) || address == "1") {
                    if (hasMobilePhone || hasTelephone) {
                        sb.Append("<LineBreak/>");
                    }
                    sb.Append("地址:").Append(SecurityElement.Escape(tenantInfo.Address));
                }
                // Closing the element here keeps the fragment well formed whatever subset of lines
                // was appended.
                sb.Append("</Paragraph>");
                // The fragment is inserted unescaped on purpose, as it is markup; its values were
                // escaped as they were appended.
                return template.Replace("#{TenantInfoRow}", sb.ToString());
            }
            // Reached only when all three settings hold a value other than blank or "1".
            return template.Replace("#{TenantInfoRow}", "");
        }

        /// <summary>
        /// format所有模板里的商家信息地址电话，测试打印使用
        /// </summary>
        /// /// <param name="template">模板</param>
        public static string MakeTenantInfoForTest(string template) {
            // Uses the same three settings and the same show and hide rules as
            // MakeTenantInfo(string), so a test print shows the same layout.
            string address = PrintConfig.Get("print_tenant_address");
            string mobilePhone = PrintConfig.Get("print_tenant_mobile_phone");
            string telephone = PrintConfig.Get("print_tenant_telephone");
            // The condition matches the live method exactly. A change to the visibility rules has
            // to be made in both methods, or test prints will stop matching real ones.
            if (!(!string.IsNullOrWhiteSpace(address) && address != "1"
                   && !string.IsNullOrWhiteSpace(mobilePhone) && mobilePhone != "1"
                   && !string.IsNullOrWhiteSpace(telephone) && telephone != "1")) {
                // Builds the same bordered paragraph as the live method, with the same top rule
                // and spacing.
                StringBuilder sb = new StringBuilder("<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>");
                bool hasMobilePhone = false, hasTelephone = false;
                if (string.IsNullOrWhiteSpace(mobilePhone) || mobilePhone == "1") {
                    hasMobilePhone = true;
                    // Fixed literal text is appended instead of TenantInfoCache values, so this
                    // path never reads the cache.
                    sb.Append("手机:").Append("158*****666");
                }
                if (string.IsNullOrWhiteSpace(telephone) || telephone == "1") {
                    if (hasMobilePhone) {
                        sb.Append("<LineBreak/>");
                    }
                    hasTelephone = true;
                    // The break logic mirrors the live method: a break only when a mobile line
                    // precedes this one.
                    sb.Append("电话:").Append("010-*****999");
                }
                if (string.IsNullOrWhiteSpace(address) || address == "1") {
                    if (hasMobilePhone || hasTelephone) {
                        sb.Append("<LineBreak/>");
                    }
                    // The address line follows the same break rule, needing a break if either
                    // phone line was written.
                    sb.Append("地址:").Append("北京市丰台区新发地批发市场");
                }
                sb.Append("</Paragraph>");
                return template.Replace("#{TenantInfoRow}", sb.ToString());
            }
            // As in the live method, hiding all three lines removes the token entirely.
            return template.Replace("#{TenantInfoRow}", "");
        }

        /// <summary>
        /// 格式化其它打印属性，如字体、宽度、超大必填信息
        /// </summary>
        /// <param name="template">模板</param>
        public static string MakeFlowDocument(string template) {
            // Three settings drive the layout: paper width code, body font size and font mode. Any
            // of them may be missing; each branch below falls back to defaults rather than
            // failing.
            string width = PrintConfig.Get("print_size");
            string fontSizePrint = PrintConfig.Get("print_font_size");
            string fontMode = PrintConfig.Get("print_font_mode");
            //========设置字体显示外层表格值========
            string fontSize = "15";
            string fontSizeLarge = "25";
            string fontSizeTitle = "19";
            // Each supported size keeps a fixed trio of body, large and title sizes. Example:
            // "12.5" gives 12.5 for the body, 22 for the large runs and 16.5 for the title.
            switch (fontSizePrint) {
                case "15":
                    fontSize = "15";
                    fontSizeLarge = "25";
                    fontSizeTitle = "19";
                    break;
                case "14":
                    fontSize = "14";
                    fontSizeLarge = "24";
                    fontSizeTitle = "18";
                    break;
                case "12.5":
                    fontSize = "12.5";
                    fontSizeLarge = "22";
                    fontSizeTitle = "16.5";
                    break;
            }
            // #{FontSizeTitle} receives the value held in fontSizeTitle. For example, setting "15"
            // puts 19 into #{FontSizeTitle}, while 25 is kept for the #{FontSizeLarge} step below.
            template = template.Replace("#{FontSize}", fontSize).Replace("#{FontSizeTitle}", fontSizeTitle);
            // In font mode "2", or when no mode is set, the large runs (order number, buyer and
            // seller) get the large size, which is 25 at setting "15". In any other mode they get
            // the body size, so they print no larger than the surrounding text.
            if (fontMode == "2" || string.IsNullOrWhiteSpace(fontMode)) {
                // The closing brace keeps "#{FontSize}" from matching inside "#{FontSizeLarge}".
                // So replacing the body size first does not damage this token, and the order of
                // the two replacements does not matter.
                template = template.Replace("#{FontSizeLarge}", fontSizeLarge);
            } else {
                // With a non-empty mode other than "2", for example "1", the large runs take the
                // body size, such as 14 at setting "14".
                template = template.Replace("#{FontSizeLarge}", fontSize);
            }
            //=======宽度设置值========
            if (width == "1") {
                // Width code "1" gives a 176-unit column and 88 for #{HalfColumnWidth}. In
                // GhTemplate, both the FlowDocument ColumnWidth and its single TableColumn take
                // that value, so the page and table stay the same width.
                template = template.Replace("#{ColumnWidth}", "176").Replace("#{HalfColumnWidth}", "88");
            } else if (width == "2") {
                // Width code "2" gives 240 and a half width of 120. "#{HalfColumnWidth}" does not
                // contain "#{ColumnWidth}", so the first replacement leaves it intact.
                template = template.Replace("#{ColumnWidth}", "240").Replace("#{HalfColumnWidth}", "120");
            } else {
                // Any other value, including a missing setting, gives the widest layout: 272, with
                // a half width of 136.
                template = template.Replace("#{ColumnWidth}", "272").Replace("#{HalfColumnWidth}", "136");
            }
            // Only the font and width tokens are filled here. Tenant, order and row tokens must be
            // filled by the other methods, before or after this call.
            return template;
        }
    }
}
