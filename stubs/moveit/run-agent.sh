#!/usr/bin/env bash
# Starts the agent on the MOVEit stand-in: the server on a copy of the sample data, a run folder
# with the site settings file, a startup script and a claims file, then EvnoLix.exe (or, with
# "addon", the add-on build) under xvfb-run. Build first: dotnet build WebEcs.slnx
set -euo pipefail
top="$(cd "$(dirname "$0")/../.." && pwd)"
port="${PORT:-18080}"
run="$(mktemp -d /tmp/evnolix-run.XXXXXX)"
site="http://127.0.0.1:$port"

exe="$top/EvnoLix/bin/Debug/net48/EvnoLix.exe"
[ "${1:-}" = "addon" ] && exe="$top/EvnoLix/src/AddOn/bin/Debug/net48/EvnoLix.exe"

cp -r "$top/stubs/moveit/data" "$run/site"
mono "$top/stubs/moveit/bin/Debug/net48/MoveItStub.exe" "$port" "$run/site" > "$run/site.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
sleep 2

mkdir -p "$run/Upload" "$run/Download"
echo "ISA*00*CLAIMS FROM LORLA*~" > "$run/Upload/claims0105.txt"
cat > "$run/c:\\norrimex\\ecs\\EvraDex\\EvraDexScript.ccs" <<XML
<?xml version="1.0"?>
<Script>
  <UploadDirectory>$run/Upload/</UploadDirectory>
  <DownloadDirectory>$run/Download/</DownloadDirectory>
  <Url>$site/</Url>
  <Domain>127.0.0.1</Domain>
  <Host>moveit</Host>
  <AccountOptionsHomeUrl>$site/human.aspx?Arg12=account</AccountOptionsHomeUrl>
  <WizardAccountOptionsUrl>$site/human.aspx?Arg12=wizchangeactivex</WizardAccountOptionsUrl>
  <WizardInstallationUrl>$site/human.aspx?arg12=wizinstallactivex</WizardInstallationUrl>
  <FileUploadUrl>$site/MOVEitISAPI/MOVEitISAPI.dll?action=upload_nowiz</FileUploadUrl>
</Script>
XML
cat > "$run/c:\\norrimex\\ecs\\WebEcsStartup.ccs" <<XML
<?xml version="1.0"?>
<WebEcsStartup>
  <LoginName>lorlaprov</LoginName>
  <Password>lorla2024</Password>
  <TransmitMode>${TRANSMIT_MODE:-0}</TransmitMode>
  <IeVersion>11</IeVersion>
  <Ansi5010>${ANSI_5010:-N}</Ansi5010>
</WebEcsStartup>
XML

(cd "$run" && xvfb-run -a mono "$exe")
echo "run folder: $run"
ls -1 "$run" "$run/Download" "$run/site/Inbox/lorlaprov" 2>/dev/null || true
