/*
 * Builds the XAML FlowDocument text for printed receipts by swapping #{Name} placeholders in
 * string templates with plain string replacement. Narrow templates leave font size and column
 * width as placeholders, which MakeFlowDocument fills from the print settings. They also carry a
 * #{TenantInfoRow} slot that MakeTenantInfo(string) fills or clears. Wide templates are fixed at
 * 743 units and take the shared signature and tenant address/phone blocks, whose placeholders
 * MakeTenantInfo(string, double) fills. For SzOrder, MakeSzTitle fills the header slots,
 * MakeSzOrderContentWide fills the body rows, and MakeBzWide fills the remark row. Every method
 * returns a new string and none of them assigns to the template fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.common.utils;
using RenlaDex.print.model;
using RenlaDex.sz.model;

namespace RenlaDex.print.utils
{
	/// <summary>
	/// Static field initializers run in textual order, so SignatureAreaWide and TenantInfoBottomWide
	/// must stay declared above the wide templates that concatenate them. If they are moved below,
	/// those templates are built while the fields are still null, and the signature and address
	/// blocks silently drop out.
	/// </summary>
	public static class PrintTemplate
	{
		public const double TableRowHeight = 24.11;

		public const double ShBaseHeight = 172.21;
		public const double HsBaseHeight = 148.1;

        #region 新版模板变量
        //签字区域宽版
        private static string SignatureAreaWide =
            @"                    <Table Margin='0'>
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
        //租户地址电话区域宽版
        public static string TenantInfoBottomWide =
    @"    <Table FontSize='12' Margin='0' Padding='0'>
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
        //收货单宽版含毛重去杂字段
        public static string TableColumnWithGrossRow =
    @"                        <Table.Columns>
                            <TableColumn Width='0.8*' />
                            <TableColumn Width='0.6*' />
                            <TableColumn Width='0.5*' />
                            <TableColumn Width='0.7*' />
                            <TableColumn Width='1*' />
                            <TableColumn Width='0.5*' />
                        </Table.Columns>
";
        /// <summary>
        /// Header row for the six-column layout that TableColumnWithGrossRow declares just above.
        /// The two must keep the same count, because each TableCell lines up with the next declared
        /// TableColumn. The star widths are proportional and sum to 4.1, so the product-name column
        /// gets 0.8/4.1, about 19.5% of the table width, and the net-weight column gets 1/4.1,
        /// about 24.4%. The pair fits the #{tableColumnsWidthRow} and #{TableHeadRow} slots of
        /// ShTemplateWide. Its cells use the BorderedCell style, which only the wide templates
        /// define.
        /// </summary>
        public static string TableHeadWithGrossRow =
            @"                            <TableRow FontWeight='Bold'>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>商品名称</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>毛重</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>皮重</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>去杂</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>净重</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>价格</Paragraph>
                                </TableCell>
                            </TableRow>
";
        //收货单宽版含数量去杂字段
        public static string TableColumnWithWeightRow =
    @"                        <Table.Columns>
                            <TableColumn Width='0.9*' />
                            <TableColumn Width='0.7*' />
                            <TableColumn Width='1*' />
                            <TableColumn Width='1.2*' />
                            <TableColumn Width='0.7*' />
                        </Table.Columns>
";
        /// <summary>
        /// Five-column counterpart of the pair above. TableColumnWithWeightRow declares five star
        /// widths summing to 4.5, so the net-weight column gets 1.2/4.5, about 26.7% of the width,
        /// and this header row supplies one bold cell per column. Use one pair as a whole for a
        /// given document. Mixing the six-column width list with this five-cell header leaves a
        /// declared column without a header cell.
        /// </summary>
        public static string TableHeadWithWeightRow =
            @"                            <TableRow FontWeight='Bold'>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>商品名称</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>数量</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>去杂</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>净重</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>价格</Paragraph>
                                </TableCell>
                            </TableRow>
";

        #endregion
        #region 操作费模板
        /// <summary>
        /// Narrow single-column receipt. #{FontSize} and #{ColumnWidth} are left for
        /// MakeFlowDocument, and #{TenantInfoRow} is left for MakeTenantInfo(string). The implicit
        /// styles in the resources set padding, margin and cell spacing to zero for every table,
        /// cell and paragraph, so the narrow column loses no width to default spacing. Only the
        /// explicit Margin='0 5' on the details paragraph adds space. #{ZxInfo} sits directly
        /// inside the table cell, so it must be a complete block-level XAML fragment whose text is
        /// already escaped.
        /// </summary>
        public static string HandingCostTemplate =
    @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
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
    <Paragraph Margin='0 5'>时间:#{CreatedTime}<LineBreak />职员:#{EmployeeInfo}<LineBreak />卖方:#{SellerName}</Paragraph>
          #{ZxInfo}
    #{TenantInfoRow}
                </TableCell>
            </TableRow>
        </TableRowGroup>
    </Table>
</FlowDocument>
";
        #endregion
        #region 售货单模板

        /// <summary>
        /// Narrow sales receipt using the same zero-spacing styles as the template above.
        /// #{FontSizeLarge} sizes the serial number, buyer and seller runs. MakeFlowDocument sets
        /// it to the larger size or to the body size depending on the font mode, so those three
        /// fields are enlarged in only one mode. #{CjInfo}, #{CzInfo} and #{FkInfo} each take a
        /// block-level XAML fragment and appear in that order between the header paragraph and the
        /// tenant row.
        /// </summary>
        public static string ShTemplate =
    @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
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
    <Paragraph Margin='0 5'>序号:No.<Run FontSize='#{FontSizeLarge}'>#{CjPx}</Run>-#{VipPx}<LineBreak />时间:#{CreatedTime}<LineBreak />职员:#{EmployeeInfo}<LineBreak />买方:<Run FontSize='#{FontSizeLarge}'>#{VipName}</Run><LineBreak />卖方:<Run FontSize='#{FontSizeLarge}'>#{SellerName}</Run></Paragraph>
          #{CjInfo}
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
        /// Wide sales receipt with fixed width and font size, so MakeFlowDocument finds nothing to
        /// replace in it. BorderedTable draws only the left and top edges, and BorderedCell draws
        /// only the right and bottom of each cell, so together they form a single-line grid with no
        /// doubled borders; BorderedTable1 draws the outer frame. The detail table declares no
        /// columns of its own: #{tableColumnsWidthRow} and #{TableHeadRow} take one of the
        /// column/header pairs above, followed by the item, payment and remark rows. The remark row
        /// is the #{DescriptionRow} that MakeBzWide fills.
        /// </summary>
        public static readonly string ShTemplateWide =
    @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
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
                                    <Paragraph>#{OrderTitle}<Run FontSize='20'>#{CjPx}</Run>-#{VipPx}</Paragraph>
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
                            #{TableHeadRow}                            #{CjInfoRow}                            #{FkInfoRow}                            #{DescriptionRow}                        </TableRowGroup>
                    </Table>
" + SignatureAreaWide +
        "                </TableCell>\n            </TableRow>\n        </TableRowGroup>\n    </Table>\n" +
        TenantInfoBottomWide + "</FlowDocument>\n";
        #endregion

        #region 核算收货模板

        /// <summary>
        /// Narrow wrapper whose only content slot is #{HsXq}. The caller supplies the whole body as
        /// a block-level XAML fragment, while width and font size still come from MakeFlowDocument.
        /// It has no #{TenantInfoRow}, so MakeTenantInfo(string) returns it unchanged.
        /// </summary>
        public static string ShHsTemplate =
    @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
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
        /// Narrow handover sheet: a fixed centred title, then the #{TransportInfo} fragment and the
        /// tenant contact row. Like the other narrow templates it must go through MakeFlowDocument.
        /// Otherwise the literal #{FontSize} and #{ColumnWidth} text stays in numeric attributes
        /// such as FontSize.
        /// </summary>
        public static string ShHsTransportTemplate =
    @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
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
        /// Narrow check sheet. Time, customer and batch print as three lines of one paragraph
        /// separated by LineBreak, followed by the #{ShXq} fragment. Margin='0 2 0 0' is the only
        /// spacing that paragraph gets, because the implicit Paragraph style sets every other
        /// margin and padding to zero.
        /// </summary>
        public static string ShHsXqTemplate =
    @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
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
        /// Wide check receipt. Unlike ShTemplateWide, its item table has a fixed four-cell header,
        /// so #{ProductListRow} must supply rows of four cells each. #{CarNoInfoRow} sits inside
        /// the header table's row group, so it must be whole TableRow elements or empty.
        /// #{TransportInfo} closes the document after the tenant block. ShHsTransportTemplateWide
        /// can fill it, and that fragment's BorderedTable1 reference resolves only because this
        /// document's resources define that key. xml:space='preserve' on the employee paragraph
        /// keeps repeated spaces in that value.
        /// </summary>
        public static readonly string ShHsTemplateWide =
    @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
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
                                    <Paragraph TextAlignment='Center'>金额</Paragraph>
                                </TableCell>
                                <TableCell Style='{StaticResource BorderedCell}'>
                                    <Paragraph TextAlignment='Center'>均价</Paragraph>
                                </TableCell>
                            </TableRow>
                            #{ProductListRow}
                        </TableRowGroup>
                    </Table>
" + SignatureAreaWide +
        "                </TableCell>\n            </TableRow>\n        </TableRowGroup>\n    </Table>\n" +
        TenantInfoBottomWide + "#{TransportInfo}</FlowDocument>";
        /// <summary>
        /// A Table fragment rather than a whole document: it has no FlowDocument root or resources
        /// of its own, so its BorderedTable1 style resolves only inside a document that defines it.
        /// #{MarginTop} sets the gap above its frame. Because it also appends TenantInfoBottomWide,
        /// the combined document holds two #{TenantAddress} and #{TenantPhone} pairs.
        /// String.Replace changes every occurrence, so one MakeTenantInfo(string, double) call
        /// fills both, as long as it runs after this fragment is inserted.
        /// </summary>
        public static readonly string ShHsTransportTemplateWide =
    @"    <Table Margin='#{MarginTop}' Style='{StaticResource BorderedTable1}'>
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
" + SignatureAreaWide + "                </TableCell>\n            </TableRow>\n        </TableRowGroup>\n    </Table>\n" + TenantInfoBottomWide;
        #endregion

        #region 结算单模板

        /// <summary>
        /// Narrow settlement receipt. #{TitleInfo} is the inner content of a Paragraph, so it must
        /// be inline XAML such as text, Run or LineBreak. #{JsInfo} and #{VipInfoRow} sit directly
        /// in the table cell, so they must be block elements such as Paragraph or Table.
        /// #{TenantInfoRow} comes last, so the contact paragraph, when shown, closes the receipt.
        /// </summary>
        public static string JsTemplate =
    @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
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
        /// Wide template for SzOrder. MakeSzTitle fills the six header slots, and
        /// MakeSzOrderContentWide fills #{SzRow} with three rows and #{DescriptionRow} with a
        /// remark row. Both are sized for this table's three columns: 150, 271 and an Auto column.
        /// BorderedCell here pads '3 6 3 6', taller than the 3 used in the sales and check
        /// templates. xml:space='preserve' on the batch paragraph keeps the run of spaces that
        /// MakeSzTitle puts inside the batch label.
        /// </summary>
        public static readonly string SzTemplateWide =
    @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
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
" + SignatureAreaWide + "                </TableCell>\n            </TableRow>\n        </TableRowGroup>\n    </Table>\n" +
                        TenantInfoBottomWide + "</FlowDocument>\n";
        /// <summary>
        /// Wide settlement receipt, built like SzTemplateWide but with a 260-unit middle column and
        /// #{VipMobilePhone} in place of the batch slot. #{JsRow} rows need three cells per row, or
        /// column spans adding up to three, to line up with the declared columns. A remark row
        /// built with MakeBzWide should get a column size of 3 so it spans all of them.
        /// </summary>
        public static readonly string JsTemplateWide =
    @"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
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
" + SignatureAreaWide + "                </TableCell>\n            </TableRow>\n        </TableRowGroup>\n    </Table>\n" +
                        TenantInfoBottomWide + "</FlowDocument>\n";

        #endregion
       
        #region 公用方法

        /// <summary>
        /// Fills the #{TenantAddress} and #{TenantPhone} slots that the wide templates get from
        /// TenantInfoBottomWide, reading both values from TenantInfoCache.TenantInfo. Replace
        /// changes every occurrence, so a document holding the tenant block twice, such as a check
        /// receipt with its transport fragment, is filled in one call.
        /// </summary>
        public static string MakeTenantInfo(string template, double width)
        {
            // No print setting is consulted here, so on wide templates the address and phone print
            // whenever the slots exist. SecurityElement.Escape keeps characters such as & or < in
            // the values from breaking the XAML parse.
            return template.Replace("#{TenantAddress}", SecurityElement.Escape(TenantInfoCache.TenantInfo.Address))
                .Replace("#{TenantPhone}", SecurityElement.Escape(TenantInfoCache.TenantInfo.TelPhone));
        }

        /// <summary>
        /// Replaces #{DescriptionRow} with one bordered row whose cell spans columnSize columns and
        /// holds the remark, with the void note added after it. columnSize is concatenated as a
        /// double, so 3D becomes "3" in ColumnSpan; it must be a whole number, because ColumnSpan
        /// takes an integer. A template without #{DescriptionRow} comes back unchanged.
        /// </summary>
        public static string MakeBzWide(string template, string bz, string zfbz, double columnSize)
        {
            // A null, empty or blank remark becomes empty text. Otherwise a remark made only of
            // spaces would print those spaces, since xml:space='preserve' keeps them.
            if (string.IsNullOrWhiteSpace(bz))
            {
                bz = "";
            }
            // The void note is added only when it has visible text. Example: bz "" and zfbz "X"
            // give " 作废:X", so the cell shows the remark label, a space and the void label. With
            // bz "late" the result is "late 作废:X".
            if (!string.IsNullOrWhiteSpace(zfbz))
            {
                bz = bz + " 作废:" + zfbz;
            }
            // The remark and the void note arrive as XAML text (escaped by the callers, the void
            // note with its &#xa0; entities), so they are inserted as they are.
            // xml:space='preserve' keeps repeated spaces in the remark, which XAML would otherwise
            // collapse.
            template = template.Replace("#{DescriptionRow}",
                @"<TableRow >
                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='" + columnSize +
                "'>\n                                    <Paragraph xml:space='preserve'>备注:" + bz +
                "</Paragraph>\n                                </TableCell>\n                            </TableRow>\n");
            return template;
        }

        /// <summary>
        /// Fills the six header slots of SzTemplateWide from one SzOrder, putting each value after
        /// its label. The batch slot is the only one that can come out empty: with a null or blank
        /// BatchCode, the label is dropped too. A null CreatedTime falls back to default(DateTime)
        /// through GetValueOrDefault and prints as 0001-01-01 00:00:00. isDirectly and the
        /// rejection state go to PrintUtils.MakePrintTime, which produces the print-time text.
        /// </summary>
        public static string MakeSzTitle(string template, SzOrder szOrder
            , bool isDirectly)
        {
            // The order counts as rejected only when PrintState equals the zx_zf value of
            // SHPrintState.EnumState. That flag and RejectedTime, defaulted when null, are what
            // MakePrintTime receives.
            bool isRejected = szOrder.PrintState == (int)SHPrintState.EnumState.zx_zf;
            // Every order field except the formatted date is escaped, because it lands inside
            // Paragraph text where a raw & or < would make the XAML invalid.
            return
                template.Replace("#{EmployeeInfo}",
                    "职员:" + SecurityElement.Escape(szOrder.EmployeeName))
                    .Replace("#{BatchCode}", (string.IsNullOrWhiteSpace(szOrder.BatchCode) ? "" : "批    次:" + SecurityElement.Escape(szOrder.BatchCode)))
                    .Replace("#{CreatedTime}",
                        "录入时间:" + szOrder.CreatedTime.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"))
                    .Replace("#{VipInfo}", "客户:" + SecurityElement.Escape(szOrder.VipName))
                    .Replace("#{OrderCode}", "单据编号:" + SecurityElement.Escape(szOrder.SzCode))
                    .Replace("#{PrintTime}", "打印时间:" + PrintUtils.MakePrintTime(
                        isDirectly, szOrder.CreatedTime.GetValueOrDefault(),
                        isRejected, szOrder.RejectedTime.GetValueOrDefault()));
        }

        /// <summary>
        /// Builds the three body rows of SzTemplateWide, then the remark row, and returns the
        /// template with #{SzRow} and #{DescriptionRow} filled. Row one spans the name across two
        /// columns. Row two splits the amount into a figure cell and a converted cell. Row three
        /// spans the payment method. So each row covers exactly the three declared columns.
        /// </summary>
        public static string MakeSzOrderContentWide(string template, SzOrder szOrder)
        {
            // Math.Abs makes a negative stored amount print as positive, and a null PayMoney
            // counts as 0. Example: PayMoney -120.5 becomes 120.5 before it is passed on with 2 as
            // the decimal count. The same string feeds both amount cells, so they always show one
            // value.
            string payMoneyText = MathCalculateUtil.RoundAsStringWithDecimalExactly(
                Math.Abs(szOrder.PayMoney.GetValueOrDefault()), 2);

            // The type name and payment method come from the order and go through
            // SecurityElement.Escape. payMoneyText and the Dx.MoneyToUpper result are inserted as
            // they are.
            string orderRow = "<TableRow>\n                                <TableCell Style='{StaticResource BorderedCell}'>\n                                    <Paragraph TextAlignment='Center'>支出名称</Paragraph>\n                                </TableCell>\n                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n                                    <Paragraph TextAlignment='Center'>" +
                              SecurityElement.Escape(szOrder.SzTypeName) +
                              "</Paragraph>\n                                </TableCell>\n                            </TableRow>\n" +
                              "<TableRow>\n                                <TableCell Style='{StaticResource BorderedCell}'>\n                                    <Paragraph TextAlignment='Center'>金额</Paragraph>\n                                </TableCell>\n                                <TableCell Style='{StaticResource BorderedCell}'>\n                                    <Paragraph TextAlignment='Center'>￥" +
                              payMoneyText +
                              "</Paragraph>\n                                </TableCell>\n                                <TableCell Style='{StaticResource BorderedCell}'>\n                                    <Paragraph TextAlignment='Center'>" +
                              Dx.MoneyToUpper(payMoneyText) +
                              "</Paragraph>\n                                </TableCell>\n                            </TableRow>\n<TableRow>\n                                <TableCell Style='{StaticResource BorderedCell}'>\n                                    <Paragraph TextAlignment='Center'>支付方式</Paragraph>\n                                </TableCell>\n                                <TableCell Style='{StaticResource BorderedCell}' ColumnSpan='2'>\n                                    <Paragraph TextAlignment='Center'>" +
                              SecurityElement.Escape(szOrder.ZFFS) +
                              "</Paragraph>\n                                </TableCell>\n                            </TableRow>\n";
            // The template holds one #{SzRow}, so the three rows appear once.
            template = template.Replace("#{SzRow}", orderRow);
            // The description is escaped here because MakeBzWide inserts it as it is. A void note
            // is built from RejectedTime and RejectedDesc only when PrintState is the zx_zf value.
            // Otherwise null is passed and MakeBzWide adds nothing. The 3D column size makes the
            // remark span all three columns.
            return MakeBzWide(template, SecurityElement.Escape(szOrder.Description),
                (szOrder.PrintState == (int)SHPrintState.EnumState.zx_zf ? PrintUtils.MakeZfBz(szOrder.RejectedTime.GetValueOrDefault(), szOrder.RejectedDesc) : null), 3D);
        }
        
        /// <summary>
        /// Fills #{TenantInfoRow} in the narrow templates from three print settings. A setting that
        /// is blank or "1" shows its line, and any other value hides it. When all three are hidden,
        /// the slot becomes empty text, so no bordered paragraph is left behind. Otherwise one
        /// paragraph with a top rule lists mobile, telephone and address in that fixed order.
        /// </summary>
        public static string MakeTenantInfo(string template)
        {
            string printTenantAddress = PrintConfig.Get("print_tenant_address");
            string printTenantMobilePhone = PrintConfig.Get("print_tenant_mobile_phone");
            string printTenantTelephone = PrintConfig.Get("print_tenant_telephone");
            // Example: address "0", mobile "0" and telephone "0" take this branch and print
            // nothing. Change any one of them to "" or "1" and the paragraph is built.
            if (!string.IsNullOrWhiteSpace(printTenantAddress) && printTenantAddress != "1"
                && !string.IsNullOrWhiteSpace(printTenantMobilePhone) && printTenantMobilePhone != "1"
                && !string.IsNullOrWhiteSpace(printTenantTelephone) && printTenantTelephone != "1")
            {
                return template.Replace("#{TenantInfoRow}", "");
            }
            // The cached tenant details are read only when at least one line will print.
            var tenantInfo = TenantInfoCache.TenantInfo;
            // The explicit top border, margin and padding override the zero values of the narrow
            // templates' implicit Paragraph style, so the contact lines are set apart from the
            // receipt body by a rule and 5 units of space.
            StringBuilder sb = new StringBuilder("<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>");
            // These flags place the LineBreak separators. A break goes before a line only if an
            // earlier line was written, so the paragraph never starts with an empty line. Example:
            // with mobile hidden and telephone and address shown, the paragraph holds the
            // telephone line, one LineBreak, then the address.
            bool hadMobilePhone = false;
            bool hadTelephone = false;
            if (string.IsNullOrWhiteSpace(printTenantMobilePhone) || printTenantMobilePhone == "1")
            {
                hadMobilePhone = true;
                sb.Append("手机:").Append(SecurityElement.Escape(tenantInfo.MobilePhone));
            }
            if (string.IsNullOrWhiteSpace(printTenantTelephone) || printTenantTelephone == "1")
            {
                if (hadMobilePhone)
                {
                    sb.Append("<LineBreak/>");
                }
                hadTelephone = true;
                sb.Append("电话:").Append(SecurityElement.Escape(tenantInfo.TelPhone));
            }
            if (string.IsNullOrWhiteSpace(printTenantAddress) || printTenantAddress == "1")
            {
                // The address checks both flags because it may follow either earlier line, or
                // stand first when both are hidden.
                if (hadMobilePhone || hadTelephone)
                {
                    sb.Append("<LineBreak/>");
                }
                sb.Append("地址:").Append(SecurityElement.Escape(tenantInfo.Address));
            }
            sb.Append("</Paragraph>");
            return template.Replace("#{TenantInfoRow}", sb.ToString());
        }

        /// <summary>
        /// Uses the same show/hide decisions and line order as MakeTenantInfo(string), but with
        /// fixed sample text instead of the cached tenant details, so the output shows which lines
        /// the current settings enable without reading TenantInfoCache. A change to the rules or
        /// the order in one method must be made in the other, or the sample stops matching real
        /// output.
        /// </summary>
        public static string MakeTenantInfoForTest(string template)
        {
            string printTenantAddress = PrintConfig.Get("print_tenant_address");
            string printTenantMobilePhone = PrintConfig.Get("print_tenant_mobile_phone");
            string printTenantTelephone = PrintConfig.Get("print_tenant_telephone");
            if (!string.IsNullOrWhiteSpace(printTenantAddress) && printTenantAddress != "1"
                && !string.IsNullOrWhiteSpace(printTenantMobilePhone) && printTenantMobilePhone != "1"
                && !string.IsNullOrWhiteSpace(printTenantTelephone) && printTenantTelephone != "1")
            {
                return template.Replace("#{TenantInfoRow}", "");
            }
            StringBuilder sb = new StringBuilder("<Paragraph BorderBrush='#666' BorderThickness='0 1 0 0' Margin='0 5 0 0' Padding='0 5 0 0'>");
            bool hadMobilePhone = false;
            bool hadTelephone = false;
            if (string.IsNullOrWhiteSpace(printTenantMobilePhone) || printTenantMobilePhone == "1")
            {
                hadMobilePhone = true;
                sb.Append("手机:").Append("158*****666");
            }
            if (string.IsNullOrWhiteSpace(printTenantTelephone) || printTenantTelephone == "1")
            {
                if (hadMobilePhone)
                {
                    sb.Append("<LineBreak/>");
                }
                hadTelephone = true;
                sb.Append("电话:").Append("010-*****999");
            }
            if (string.IsNullOrWhiteSpace(printTenantAddress) || printTenantAddress == "1")
            {
                if (hadMobilePhone || hadTelephone)
                {
                    sb.Append("<LineBreak/>");
                }
                sb.Append("地址:").Append("北京市丰台区新发地批发市场");
            }
            sb.Append("</Paragraph>");
            return template.Replace("#{TenantInfoRow}", sb.ToString());
        }
        /// <summary>
        /// Fills the font-size and width slots of the narrow templates from the print_size,
        /// print_font_size and print_font_mode settings. Unknown or missing values fall back to
        /// defaults, so no #{FontSize}, #{FontSizeLarge} or #{ColumnWidth} slot survives. The wide
        /// templates contain none of these slots, so one passed through here comes back unchanged.
        /// </summary>
        public static string MakeFlowDocument(string template)
        {
            string printSize = PrintConfig.Get("print_size");
            string printFontSize = PrintConfig.Get("print_font_size");
            string printFontMode = PrintConfig.Get("print_font_mode");
            // The defaults match the "15" case, so an unset or unrecognised print_font_size such
            // as "13" prints like "15".
            string fontSize = "15", fontSizeLarge = "25", fontSizeTitle = "19";

            // Each case sets a body size, a large size 9.5 to 10 units bigger and a title size
            // exactly 4 bigger. Example: "12.5" gives 22 and 16.5. The values are strings because
            // they are pasted straight into XAML attributes.
            switch (printFontSize)
            {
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
            // #{FontSizeTitle} is filled regardless of font mode, unlike #{FontSizeLarge} below.
            template = template.Replace("#{FontSize}", fontSize).Replace("#{FontSizeTitle}", fontSizeTitle);
            // Font mode "2" or unset gives #{FontSizeLarge} runs the large size. Any other mode
            // gives them the body size, so in ShTemplate the serial number, buyer and seller print
            // no larger than the rest. Example: font size "14" with mode "1" sets FontSizeLarge to
            // 14 instead of 24.
            if (printFontMode == "2" || string.IsNullOrWhiteSpace(printFontMode))
            {
                template = template.Replace("#{FontSizeLarge}", fontSizeLarge);
            }
            else
            {
                template = template.Replace("#{FontSizeLarge}", fontSize);
            }

            // print_size "1" and "2" give 176 and 240 units, and any other value, including unset,
            // gives 272. #{HalfColumnWidth} is always half of the chosen width: 240 gives 120.
            if (printSize == "1")
            {
                template = template.Replace("#{ColumnWidth}", "176")
                    .Replace("#{HalfColumnWidth}", "88");
            }
            else if (printSize == "2")
            {
                template = template.Replace("#{ColumnWidth}", "240")
                    .Replace("#{HalfColumnWidth}", "120");
            }
            else
            {
                template = template.Replace("#{ColumnWidth}", "272")
                .Replace("#{HalfColumnWidth}", "136");
            }
            return template;
        }
        #endregion
    }
}
